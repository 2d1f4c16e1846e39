// Stand-in for the browser engine behind Mono's System.Windows.Forms.WebBrowser, which is not to
// be had here. It is no HTML engine. Mono loads it as "mono-webkit" when MONO_BROWSER_ENGINE=webkit.
// It shows a page set through DocumentText as text in a white, scrolling page area: in order,
// wrapped at the page's width, bold and italic where marked, a new line at each br and p, and each
// "javascript:window.external.NAME(ARGS)" link as a link that, when clicked, calls NAME on the
// WebBrowser's ObjectForScripting. Every other member does nothing.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using Mono.WebBrowser;
using Mono.WebBrowser.DOM;

namespace Mono.WebKit
{
    public class WebBrowser : IWebBrowser
    {
        internal PageView page;
        private IDocument document;
        private IElement element;
        private INavigation navigation;

        public WebBrowser()
        {
            document = (IDocument)new DomProxy(typeof(IDocument), this).GetTransparentProxy();
            element = (IElement)new DomProxy(typeof(IElement), this).GetTransparentProxy();
            navigation = (INavigation)new DomProxy(typeof(INavigation), this).GetTransparentProxy();
        }

        public bool Load(IntPtr handle, int width, int height)
        {
            Control host = Control.FromHandle(handle);
            page = new PageView(host);
            page.Dock = DockStyle.Fill;
            host.Controls.Add(page);
            return true;
        }

        /// <summary>
        /// Answers the WebBrowser's calls on the document, its element and the navigation: the
        /// document element, and its OuterHTML, which shows the page; all else gives a default.
        /// </summary>
        private class DomProxy : RealProxy
        {
            private WebBrowser owner;

            public DomProxy(Type type, WebBrowser owner) : base(type)
            {
                this.owner = owner;
            }

            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                object result = null;
                if (call.MethodName == "get_DocumentElement")
                    result = owner.element;
                else if (call.MethodName == "get_OuterHTML")
                    result = owner.page.Html;
                else if (call.MethodName == "set_OuterHTML")
                    owner.page.Show((string)call.Args[0]);
                else
                {
                    Type type = ((MethodInfo)call.MethodBase).ReturnType;
                    if (type.IsValueType && type != typeof(void))
                        result = Activator.CreateInstance(type);
                }
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        public IDocument Document { get { return document; } }
        public INavigation Navigation { get { return navigation; } }
        public bool Initialized { get { return page != null; } }
        public IWindow Window { get { return null; } }
        public bool Offline { get { return false; } set { } }

        public void Activate() { }
        public void Deactivate() { }
        public void ExecuteScript(string script) { }
        public void FocusIn(FocusOption focus) { }
        public void FocusOut() { }
        public void Render(byte[] data) { }
        public void Render(string html) { }
        public void Render(string html, string uri, string contentType) { }
        public void Resize(int width, int height) { }
        public void Shutdown() { }

        public event AlertEventHandler Alert { add { } remove { } }
        public event ContextMenuEventHandler ContextMenuShown { add { } remove { } }
        public event CreateNewWindowEventHandler CreateNewWindow { add { } remove { } }
        public event EventHandler Focus { add { } remove { } }
        public event NodeEventHandler KeyDown { add { } remove { } }
        public event NodeEventHandler KeyPress { add { } remove { } }
        public event NodeEventHandler KeyUp { add { } remove { } }
        public event LoadCommitedEventHandler LoadCommited { add { } remove { } }
        public event LoadFinishedEventHandler LoadFinished { add { } remove { } }
        public event LoadStartedEventHandler LoadStarted { add { } remove { } }
        public event NodeEventHandler MouseClick { add { } remove { } }
        public event NodeEventHandler MouseDoubleClick { add { } remove { } }
        public event NodeEventHandler MouseDown { add { } remove { } }
        public event NodeEventHandler MouseEnter { add { } remove { } }
        public event NodeEventHandler MouseLeave { add { } remove { } }
        public event NodeEventHandler MouseMove { add { } remove { } }
        public event NodeEventHandler MouseUp { add { } remove { } }
        public event NavigationRequestedEventHandler NavigationRequested { add { } remove { } }
        public event ProgressChangedEventHandler ProgressChanged { add { } remove { } }
        public event SecurityChangedEventHandler SecurityChanged { add { } remove { } }
        public event StatusChangedEventHandler StatusChanged { add { } remove { } }
    }

    /// <summary>
    /// The page area: lays the page's text out in pieces, draws them, and follows a clicked link.
    /// </summary>
    public class PageView : Panel
    {
        private class Piece
        {
            public string text;
            public Font font;
            public string href;
            public RectangleF bounds;
        }

        private Control host;
        private string html = "";
        private List<Piece> pieces = new List<Piece>();
        private Font[] fonts = new Font[4];
        private Dictionary<Font, float> spaceWidths = new Dictionary<Font, float>();

        public PageView(Control host)
        {
            this.host = host;
            BackColor = Color.White;
            AutoScroll = true;
            DoubleBuffered = true;
            for (int style = 0; style < 4; style++)
                fonts[style] = new Font("Droid Sans Fallback", 10f, (FontStyle)style);
        }

        public string Html
        {
            get { return html; }
        }

        /// <summary>
        /// Reads the page as XML, without fetching its DTD, into pieces of text: runs of white
        /// space become one space, and a br or p starts a new line (a null piece).
        /// </summary>
        public void Show(string page)
        {
            html = page ?? "";
            pieces = new List<Piece>();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Ignore;
            settings.XmlResolver = null;
            int bold = 0, italic = 0, skip = 0;
            string href = null;
            try
            {
                using (XmlReader r = XmlReader.Create(new StringReader(html), settings))
                {
                    while (r.Read())
                    {
                        string name = r.LocalName.ToLowerInvariant();
                        int change = r.NodeType == XmlNodeType.Element && !r.IsEmptyElement ? 1 : r.NodeType == XmlNodeType.EndElement ? -1 : 0;
                        if (r.NodeType == XmlNodeType.Element && (name == "br" || name == "p"))
                            pieces.Add(null);
                        else if (name == "b" || name == "strong")
                            bold += change;
                        else if (name == "i" || name == "em")
                            italic += change;
                        else if (name == "head")
                            skip += change;
                        else if (name == "a")
                            href = change > 0 ? r.GetAttribute("href") : null;
                        else if (skip == 0 && (r.NodeType == XmlNodeType.Text || r.NodeType == XmlNodeType.Whitespace || r.NodeType == XmlNodeType.SignificantWhitespace))
                            AddText(r.Value, fonts[(bold > 0 ? 1 : 0) + (italic > 0 ? 2 : 0)], href);
                    }
                }
            }
            catch (XmlException)
            {
                // If the page is not well-formed XML, the whole text, tags included, is shown as
                // plain text, where a browser engine would still render the HTML.
                AddText(html, fonts[0], null);
            }
            LayOut();
        }

        private void AddText(string text, Font font, string href)
        {
            foreach (Match m in Regex.Matches(text, @"\s+|[\u0021-\u024F]+|."))
            {
                Piece p = new Piece();
                p.text = char.IsWhiteSpace(m.Value[0]) ? " " : m.Value;
                p.font = font;
                p.href = href;
                pieces.Add(p);
            }
        }

        private void LayOut()
        {
            float width = Math.Max(ClientSize.Width - SystemInformation.VerticalScrollBarWidth - 8, 50);
            float x = 4, y = 4, lineHeight = fonts[0].GetHeight();
            using (Graphics g = CreateGraphics())
            {
                foreach (Piece p in pieces)
                {
                    if (p == null)
                    {
                        x = 4;
                        y += lineHeight;
                        continue;
                    }
                    SizeF size = g.MeasureString(p.text, p.font, PointF.Empty, StringFormat.GenericTypographic);
                    if (p.text == " ")
                    {
                        if (!spaceWidths.ContainsKey(p.font))
                            spaceWidths[p.font] = g.MeasureString("a a", p.font, PointF.Empty, StringFormat.GenericTypographic).Width
                                - g.MeasureString("aa", p.font, PointF.Empty, StringFormat.GenericTypographic).Width;
                        size.Width = spaceWidths[p.font];
                    }
                    if (x + size.Width > width && x > 4)
                    {
                        x = 4;
                        y += lineHeight;
                    }
                    p.bounds = new RectangleF(x, y, size.Width, lineHeight);
                    x += size.Width;
                }
            }
            AutoScrollMinSize = new Size(0, (int)(y + 2 * lineHeight));
            Invalidate();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            LayOut();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.TranslateTransform(AutoScrollPosition.X, AutoScrollPosition.Y);
            foreach (Piece p in pieces)
            {
                if (p == null)
                    continue;
                if (p.href == null)
                    e.Graphics.DrawString(p.text, p.font, Brushes.Black, p.bounds.Location, StringFormat.GenericTypographic);
                else
                {
                    e.Graphics.DrawString(p.text, p.font, Brushes.Blue, p.bounds.Location, StringFormat.GenericTypographic);
                    e.Graphics.DrawLine(Pens.Blue, p.bounds.Left, p.bounds.Bottom - 2, p.bounds.Right, p.bounds.Bottom - 2);
                }
            }
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            PointF at = new PointF(e.X - AutoScrollPosition.X, e.Y - AutoScrollPosition.Y);
            foreach (Piece p in pieces)
            {
                if (p != null && p.href != null && p.bounds.Contains(at))
                {
                    Follow(p.href);
                    return;
                }
            }
        }

        /// <summary>
        /// Runs a "javascript:window.external.NAME(ARGS)" link: calls NAME on the WebBrowser's
        /// ObjectForScripting, the name matched without regard to case, with its quoted or numeric
        /// arguments converted to the parameter types, as the IDispatch of a .NET object does.
        /// </summary>
        public void Follow(string href)
        {
            Match call = Regex.Match(href, @"^javascript:window\.external\.(\w+)\((.*)\)$");
            object target = ((System.Windows.Forms.WebBrowser)host).ObjectForScripting;
            // A link that is not a window.external call is ignored here, whereas a browser engine
            // would navigate to it.
            if (!call.Success || target == null)
                return;
            List<string> args = new List<string>();
            foreach (Match arg in Regex.Matches(call.Groups[2].Value, @"'([^']*)'|(-?\d+)"))
                args.Add(arg.Groups[1].Success ? arg.Groups[1].Value : arg.Groups[2].Value);
            foreach (MethodInfo method in target.GetType().GetMethods())
            {
                ParameterInfo[] parameters = method.GetParameters();
                if (string.Equals(method.Name, call.Groups[1].Value, StringComparison.OrdinalIgnoreCase) && parameters.Length == args.Count)
                {
                    object[] values = new object[args.Count];
                    for (int i = 0; i < values.Length; i++)
                        values[i] = Convert.ChangeType(args[i], parameters[i].ParameterType);
                    method.Invoke(target, values);
                    return;
                }
            }
        }
    }
}
