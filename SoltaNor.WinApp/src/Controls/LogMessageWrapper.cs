using System.Diagnostics;
using SoltaNor.Core;

namespace SoltaNor.WinApp.Controls {
	/// <summary>
	/// Wrapper for a Debug Message, determining how to display the message
	/// (Type-Image and Backcolor. 
	/// </summary>
	public class LogMessageWrapper {
		public readonly string Who;
		public readonly TraceEventType Typ;
		public readonly string Msg;

		public LogMessageWrapper()
			: this(null) {
		}

		/// <summary>
		/// A null message leaves all three fields at their defaults: Who and Msg null, Typ the zero
		/// enum value.
		/// </summary>
		public LogMessageWrapper(Message msg) {
			if (msg != null) {
				Typ = msg.Typ;
				Who = msg.Sender.ToString();
				Msg = msg.Msg;
			}
		}
	}
}
