using System;
using System.Data.OleDb;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using NUnit.Framework;

namespace JapaneseTool.Tests
{
    /// <summary>
    /// The user's side of the machine: the folder that holds the database copies, and the
    /// stored preferences. `make test` gives the run a fresh HOME.
    /// </summary>
    static class Home
    {
        public static string UserFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GarviLio", "Japanese Tool"); }
        }

        public static void Reset()
        {
            string folder = Path.GetDirectoryName(UserFolder);
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Sample Publisher", false);
        }

        public static object Preference(string name)
        {
            return Registry.GetValue(@"HKEY_CURRENT_USER\Software\Sample Publisher\Japanese Tool", name, null);
        }

        public static object Scalar(string file, string sql, params object[] values)
        {
            OleDbConnection conn = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=\"" + file + "\"");
            conn.Open();
            try
            {
                OleDbCommand cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                foreach (object value in values)
                    cmd.Parameters.AddWithValue("", value);
                return cmd.ExecuteScalar();
            }
            finally
            {
                conn.Close();
            }
        }

        public static void WaitFor(Func<bool> condition, string what)
        {
            for (int i = 0; i < 600; i++)
            {
                if (condition())
                    return;
                Thread.Sleep(100);
            }
            Assert.Fail("Timed out waiting for " + what);
        }

        /// <summary>
        /// The open form whose type has the given name, once it is shown.
        /// </summary>
        public static Form WaitForForm(string typeName)
        {
            Form found = null;
            WaitFor(delegate
            {
                try
                {
                    found = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == typeName && f.IsHandleCreated && f.Visible);
                }
                catch (InvalidOperationException)
                {
                }
                return found != null;
            }, typeName);
            return found;
        }

        public static T WaitForForm<T>() where T : Form
        {
            return (T)WaitForForm(typeof(T).Name);
        }

        public static object Field(object o, string name)
        {
            return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        /// <summary>
        /// Runs action on the thread of form f and waits for it.
        /// </summary>
        public static void On(Form f, Action action)
        {
            f.Invoke(action);
        }

        /// <summary>
        /// Clicks a button of form f, on the form's thread.
        /// </summary>
        public static void Press(Form f, string button)
        {
            On(f, () => ((Button)Find(f, button)).PerformClick());
        }

        public static Control Find(Form f, string name)
        {
            return f.Controls.Find(name, true)[0];
        }
    }

    /// <summary>
    /// The update and sync server stand-in, started as a process of its own.
    /// </summary>
    class Server : IDisposable
    {
        static int nextPort = 18930;
        public int Port = nextPort++;
        public string Uploads = Path.GetTempFileName();
        Process process;

        public Server(string latestVersion)
        {
            File.WriteAllText(Uploads, "");
            process = Process.Start(new ProcessStartInfo("mono", "UpdateServer.exe " + Port + " " + latestVersion + " " + Uploads) { UseShellExecute = false });
            Home.WaitFor(delegate
            {
                try { new System.Net.Sockets.TcpClient("127.0.0.1", Port).Close(); return true; }
                catch (System.Net.Sockets.SocketException) { return false; }
            }, "the update server");
            UseAsProxy(Port);
        }

        /// <summary>
        /// As http_proxy does for the program: every request goes to the given port.
        /// </summary>
        public static void UseAsProxy(int port)
        {
            System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy("http://127.0.0.1:" + port + "/");
        }

        public string[] Lines
        {
            get { return File.ReadAllLines(Uploads); }
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }

    /// <summary>
    /// The program's main window, run on a thread of its own as Program.Main runs it, and driven
    /// as a user drives it.
    /// </summary>
    class App
    {
        public LookupForm Form;

        public static App Start(bool waitForLoading = true)
        {
            App app = new App();
            Thread thread = new Thread(delegate()
            {
                app.Form = new LookupForm();
                Application.Run(app.Form);
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            Home.WaitFor(() => app.Form != null && app.Form.IsHandleCreated, "the main window");
            if (waitForLoading)
                Home.WaitFor(() => !(bool)app.Get("loading"), "the dictionaries to load");
            return app;
        }

        public object Get(string field)
        {
            return Form.Invoke((Func<object>)(() => Home.Field(Form, field)));
        }

        /// <summary>
        /// Reads a property of one of the window's controls, on the window's thread.
        /// </summary>
        public object Read(string control, string property)
        {
            return Form.Invoke((Func<object>)delegate
            {
                object c = Home.Field(Form, control);
                return c.GetType().GetProperty(property).GetValue(c, null);
            });
        }

        public void Do(Action action)
        {
            Form.Invoke(action);
        }

        public void Type(string text)
        {
            Do(() => ((TextBox)Home.Field(Form, "lookupTextBox")).Text = text);
        }

        public void Choose(string language, string mode)
        {
            Do(delegate
            {
                ((ComboBox)Home.Field(Form, "lookupLanguage")).SelectedItem = language;
                ((ComboBox)Home.Field(Form, "lookupModeMenu")).SelectedItem = mode;
            });
        }

        public string Lookup(string text, string language = "Japanese", string mode = "Normal")
        {
            Choose(language, mode);
            Type(text);
            return Page;
        }

        public string Page
        {
            get { return (string)Form.Invoke((Func<object>)(() => ((WebBrowser)Home.Field(Form, "webBrowser1")).DocumentText)); }
        }

        /// <summary>
        /// Follows a link as the page stand-in does when it is clicked.
        /// </summary>
        public void Follow(string href)
        {
            Do(delegate
            {
                WebBrowser browser = (WebBrowser)Home.Field(Form, "webBrowser1");
                browser.Controls.OfType<Mono.WebKit.PageView>().First().Follow(href);
            });
        }

        public string Click(string linkText)
        {
            Match link = Regex.Match(Page, "<a href=\"([^\"]*)\">" + Regex.Escape(linkText) + "</a>");
            Assert.IsTrue(link.Success, "no link " + linkText + " on " + Page);
            Follow(link.Groups[1].Value);
            return Page;
        }

        /// <summary>
        /// Clicks one of the window's own links or buttons, by the name of its handler.
        /// </summary>
        public void Press(string handler, bool wait = true)
        {
            Action press = () => Form.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, new object[] { null, null });
            if (wait)
                Do(press);
            else
                Form.BeginInvoke(press);
        }

        public void Stop()
        {
            Do(delegate
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                    f.Close();
            });
        }
    }
}
