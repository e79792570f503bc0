using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SoltaNor.Ext.Visual {
	/// <summary>
	/// Abgewandelte Version der Klasse UserControl der Klassenbibliothek .NET (für den Fall mit 3.0 unterstützt werden soll!)
	/// Sie erlaubt das Abfangen von Tastendruck-Ereignissen.
	/// </summary>
	public class ExtendedUserControl : UserControl {
		/// <summary>
		/// Field layout matches the Win32 MSG structure, which PeekMessage fills in place.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		private struct MSG {
			public IntPtr hwnd;
			public Int32 message;
			public IntPtr wParam;
			public IntPtr lParam;
			public Int32 time;
			public Int32 pt_x;
			public Int32 pt_y;
		}

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		static extern Boolean PeekMessage(
			[In, Out] ref MSG msg,
			HandleRef hwnd,
			Int32 msgMin,
			Int32 msgMax,
			Int32 remove);
		
		public event KeyEventHandler ExtPreviewKeyDown;
		public event KeyEventHandler ExtPreviewKeyUp;

		public bool KeyPreview {
			get { return keyPreview; }
			set { keyPreview = value; }
		}
		/// <summary>
		/// Defaults to true; the shown preview logic never reads it.
		/// </summary>
		private bool keyPreview = true;

		protected void OnExtPreviewKeyDown(KeyEventArgs e) {
			if (ExtPreviewKeyDown != null)
				ExtPreviewKeyDown(this, e);
		}
		protected void OnExtPreviewKeyUp(KeyEventArgs e) {
			if (ExtPreviewKeyUp != null)
				ExtPreviewKeyUp(this, e);
		}
		protected override bool ProcessKeyPreview(ref Message m) {
			// Character messages are skipped; only key down/up messages raise the preview events.
			if ((m.Msg != NativeMethodsWrapper.WM_CHAR) && (m.Msg != NativeMethodsWrapper.WM_SYSCHAR) && (m.Msg != NativeMethodsWrapper.WM_IME_CHAR)) {
				// WParam holds the virtual-key code; current modifier state is OR-ed in so
				// handlers see e.g. Ctrl+C.
				KeyEventArgs ke = new KeyEventArgs(((Keys)((int)((long)m.WParam)) | ModifierKeys));
				if ((m.Msg == NativeMethodsWrapper.WM_KEYDOWN) || (m.Msg == NativeMethodsWrapper.WM_SYSKEYDOWN))
					OnExtPreviewKeyDown(ke);
				else if ((m.Msg == NativeMethodsWrapper.WM_KEYUP) || (m.Msg == NativeMethodsWrapper.WM_SYSKEYUP))
					OnExtPreviewKeyUp(ke);
				// Key-down is followed by queued WM_CHAR messages; removing them keeps a
				// suppressed key from still typing a character.
				if (ke.SuppressKeyPress) {
					RemovePendingMessages(NativeMethodsWrapper.WM_CHAR, NativeMethodsWrapper.WM_CHAR);
					RemovePendingMessages(NativeMethodsWrapper.WM_SYSCHAR, NativeMethodsWrapper.WM_SYSCHAR);
					RemovePendingMessages(NativeMethodsWrapper.WM_IME_CHAR, NativeMethodsWrapper.WM_IME_CHAR);
				}
				// Returning true stops further processing; otherwise the base preview still runs.
				if (ke.Handled)
					return ke.Handled;
			}
			return base.ProcessKeyPreview(ref m);
		}

		/// <summary>
		/// Drains all queued messages in the range for this window; touching Handle would create
		/// it, hence the IsDisposed guard. Only on Windows: user32 PeekMessage is missing under Mono.
		/// </summary>
		private void RemovePendingMessages(int msgMin, int msgMax) {
			if (!IsDisposed && Environment.OSVersion.Platform == PlatformID.Win32NT) {
				MSG msg = new MSG();
				IntPtr hwnd = Handle;
				while (PeekMessage(ref msg, new HandleRef(this, hwnd), msgMin, msgMax, NativeMethodsWrapper.PM_REMOVE)) {
				}
			}
		}
	}
}
