using SoltaNor.Core;

using System.ComponentModel;
using System.Windows.Forms;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Message = SoltaNor.Core.Message;

namespace SoltaNor.WinApp.Controls {
	/// <summary>
	/// Listet alle bisher angefallenen und noch angezeigten LogEvents auf.
	/// Innerhalb einer BindingList (damit WinForms controls autom. aktualisiert werden).
	/// </summary>
	class LogDataSource : BindingList<Views.LogMessageWrapper> {
		/// <summary>
		/// Referenz auf das Control, mit dem gesynchronisiert werden soll.
		/// </summary>
		public Control SyncControl { get; set; }

		/// <summary>
		/// MessageBus
		/// </summary>
		private MessageBus msgbus;

		/// <summary>
		/// List of all messages since past History reset, without any filter.
		/// Messages can be displayed again when filter is rejustered.
		/// </summary>
		private readonly List<Views.LogMessageWrapper> allMessageWrappers = new List<Views.LogMessageWrapper>();

		/// <summary>
		/// For performance reasons, we build a filter dictionary that holds a
		/// bool for each TraceEventType. This can be queried very fast instead
		/// via four enum values using the ==-operator.
		/// </summary>
		private readonly Dictionary<TraceEventType, bool> filter = new Dictionary<TraceEventType, bool>();

		#region Constructor

		/// <summary>
		/// Editing and adding through bound controls are turned off; items come only from the
		/// message bus.
		/// </summary>
		public LogDataSource() {
			AllowEdit = false;
			AllowNew = false;
			
			// initial filter is letting everything pass
			foreach( TraceEventType typ in Enum.GetValues( typeof( TraceEventType ) ) )
				filter[typ] = true;
		}

		#endregion

		#region Operations on Log

		/// <summary>
		/// Sets a filtering where certain TraceEventTypes are either allowed or not.
		/// </summary>
		/// <param name="adjustment">a set of TraceEventTypes and filter values.</param>
		public void AdjustFilter( IDictionary<TraceEventType, bool> adjustment ) {
			foreach( var kvp in adjustment )
				filter[kvp.Key] = kvp.Value;

			// re-synthetize the visuals with the new filter
			ClearItems();
			// Rebuilds the visible list from the unfiltered history, so types hidden earlier show
			// up again when re-enabled.
			foreach( var msg in allMessageWrappers )
				if( filter[msg.Typ] )
					Add( msg );
		}

		/// <summary>
		/// Löscht die Logliste, damit dieser wischt ihn wieder vom Display.
		/// </summary>
		public new void Clear() {
			// Both the shown list and the unfiltered history are emptied, so changing the filter
			// later cannot bring old messages back.
			base.Clear();
			allMessageWrappers.Clear();
		}

		private void AddMessage( Message msg ) {

			Views.LogMessageWrapper msgw = new Views.LogMessageWrapper( msg );

			// Every message is kept in the history, whatever the filter, so a later filter change
			// can show it.
			allMessageWrappers.Add( msgw );

			if( filter[msg.Typ] )
				try {
					// When a sync control is set and the asynchronous marshal succeeds, the item
					// is added on the GUI thread; otherwise it is added directly on the calling
					// thread.
					if( SyncControl == null || !GuiThreadHelper.InvokeAsync( SyncControl, new Action<Views.LogMessageWrapper>( Add ), msgw ) )
						Add( msgw );
				} catch( InvalidOperationException ex ) {
					Console.WriteLine( ex.ToString() );
				}
		}

		/// <summary>
		/// Gets or sets the MessageBus that is listened to for messages.
		/// </summary>
		public MessageBus MessageBus {
			get { return msgbus; }
			set {
				if( msgbus != null )
					msgbus.Message -= MsgbusMessage;

				// Switching buses drops all messages gathered from the previous bus.
				Clear();

				msgbus = value;

				if( msgbus != null ) {
					// Messages the bus stored before it was attached are replayed first, so early
					// messages are not lost.
					foreach( var msg in msgbus.History )
						AddMessage( msg );

					// From here on the bus keeps no history and the stored history is emptied; new
					// messages arrive only through the event.
					msgbus.StoreHistory = false;
					msgbus.ClearHistory();
					msgbus.Message += MsgbusMessage;
				}
			}
		}

		/// <summary>
		/// Diese List-Zeilen korrespondieren mit dem MessageBus - immer wenn
		/// eine Message im MessageBus einläuft, wird sie auch hier angehängt.
		/// </summary>
		/// <param name="msg">Eingegangene Message</param>
		private void MsgbusMessage( Message msg ) {
			AddMessage( msg );
		}
	}
		#endregion

}
