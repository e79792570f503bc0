using System;

namespace SoltaNor.Core
{
	/// <summary>
	/// 	Creates a new connection event info instance.
	/// </summary>
	public class ConnectionEventArgs : EventArgs {
		/// <summary>
		/// Holds both ends of the connection and the kind of change.
		/// </summary>
		private readonly InPort iP;
		private readonly OutPort oP;
		private readonly ConnectionEventTyp typ;

		/// <summary>
		/// 	Creates a new instance.
		/// </summary>
		public ConnectionEventArgs(InPort inPort, OutPort outPort, ConnectionEventTyp typ)
		{
			this.iP = inPort;
			this.oP = outPort;
			this.typ = typ;
		}

		/// <summary>
		/// 	Returns the involved InPort.
		/// </summary>
		public InPort InPort {
			get { return iP; }
		}

		/// <summary>
		/// 	Returns the involved OutPort.
		/// </summary>
		public OutPort OutPort {
			get { return oP; }
		}

		/// <summary>
		/// 	Type of connection event.
		/// </summary>
		public ConnectionEventTyp EventTyp {
			get { return typ; }
		}
	}
}
