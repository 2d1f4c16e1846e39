/*
 * Subclasses a form's window so it joins the Win32 clipboard viewer chain and calls a delegate on
 * each clipboard change. The form's handle events drive it: creation attaches and registers,
 * destruction unlinks, and WndProc relays chain messages to the next viewer in between.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Security.Permissions;

namespace JapaneseTool
{
	public class ClipboardViewerCallback:NativeWindow
	{
		const int WM_ACTIVATEAPP = 28;
		const int WM_DRAWCLIPBOARD = 776;
		const int WM_CHANGECBCHAIN = 781;
		private Form parent;
		private ClipboardChangedCallback changedHandler;
		private IntPtr hwndNextViewer;
		private IntPtr hWnd;

		public delegate void ClipboardChangedCallback();

		[DllImport("user32.dll")]
		private static extern IntPtr SetClipboardViewer(IntPtr handle);
		[DllImport("user32.dll")]
		private static extern bool ChangeClipboardChain(IntPtr hwnd, IntPtr nextWnd);
		[DllImport("user32.dll")]
		private static extern IntPtr SendMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

		public ClipboardViewerCallback(Form parent, ClipboardChangedCallback callback)
		{
			// Subscribing here requires that the form's handle not exist yet, or registration
			// never happens.
			parent.HandleCreated += new EventHandler(OnHandleCreated);
			parent.HandleDestroyed += new EventHandler(OnHandleDestroyed);
			this.parent = parent;
			changedHandler = callback;
		}

		internal void OnHandleCreated(object sender, EventArgs e)
		{
			hWnd = ((LookupForm)sender).Handle;
			this.AssignHandle(hWnd);
			// The returned handle is the next viewer, to which chain messages below are forwarded.
			hwndNextViewer = SetClipboardViewer(hWnd);
		}
		internal void OnHandleDestroyed(object sender, EventArgs e)
		{
			ChangeClipboardChain(hWnd, hwndNextViewer);
			this.ReleaseHandle();
		}

		[PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
		protected override void WndProc(ref Message m)
		{
			switch (m.Msg)
			{
				case ClipboardViewerCallback.WM_DRAWCLIPBOARD:
					changedHandler();
					SendMessage(hwndNextViewer, m.Msg, m.WParam, m.LParam);
					break;
				case ClipboardViewerCallback.WM_CHANGECBCHAIN:
					// If our successor leaves the chain, its own successor in LParam replaces it;
					// otherwise the notice is passed on.
					if (m.WParam == hwndNextViewer)
						hwndNextViewer = m.LParam;
					else
						SendMessage(hwndNextViewer, m.Msg, m.WParam, m.LParam);
					break;
			}
			base.WndProc(ref m);
		}
	}
}
