/*
 * Server node that receives objects from connected NChannel clients and emits them one at a time
 * on its data output. Incoming messages that fit the output's supported type are queued under
 * queueLock, and the node is activated; Work dequeues one per run and sets Reactivate while more
 * remain. ServerNodeBase sends serverId, marked Receiving, to each new connection.
 */
using System.Collections.Generic;
using SoltaNor.Core;
using SoltaNor.Lib.NChannel.Properties;
using de.torriren.nchannel;

namespace SoltaNor.Lib.NChannel {
	[ResourceNodeInfo("NChannel")]
	public class NReceivingServer : ServerNodeBase {

		private readonly OutPort dataOP;
		private readonly Queue<object> dataQueue = new Queue<object>();
		private readonly object queueLock = new object();
		private Stream stream;
		private long streamIndex;

		/// <summary>
		/// Identifies this node as a receiving server in the identification the base sends on every
		/// new connection.
		/// </summary>
		private readonly ServerIdentification serverId = new ServerIdentification {
			Name = "NChannel Server",
			Typ = ServerTyp.Receiving
		};

		protected override ServerIdentification ServerId {
			get { return serverId; }
		}

		public NReceivingServer() {

			// Ports
			var dataPortTypeProvider = new MirrorDataTypeProvider();
			dataOP = new OutPort(this, "data", dataPortTypeProvider);
			dataPortTypeProvider.OutPort = dataOP;
			dataOP.CompatibilityChecker = CompatibilityTools.InPortAnyCompatibilityChecker;
			dataOP.ConnectionChange += DataOutPortConnectionChangeHandler;
		}

		private void DataOutPortConnectionChangeHandler(Port port, int count) {
			// The output accepts any input while unconnected; the checker is cleared once it has a
			// connection.
			dataOP.CompatibilityChecker = count == 0 ? CompatibilityTools.InPortAnyCompatibilityChecker : null;
		}

		public override void Work(TokenSet ts) {
			base.Work(ts);
			if (Channel == null) return;
			lock (queueLock) {
				// At most one message is emitted per run, tagged with the stream and a rising
				// index; Reactivate stays set while the queue is not empty.
				if (dataQueue.Count > 0) {
					dataOP.UpdateToken(dataQueue.Dequeue(),
						TokenState.Valid, stream, streamIndex++);
				}
				if (dataQueue.Count > 0) Reactivate = true;
			}
		}

		protected override void StartChannel() {
			base.StartChannel();
			// Subscribes to messages on the newly created channel and opens a fresh Stream for its
			// tokens.
			Channel.MessageReceived += ChannelMessageReceivedHandler;
			stream = new Stream(this, "NChannel Server");
		}

		private void ChannelMessageReceivedHandler(object sender, MessageEventArgs e) {
			if (e.Message == null) return;
			// Unlike the client node, no identification check is made here; a message not
			// assignable to the output's type, or any message while that type is null, is logged
			// and dropped.
			if (dataOP.SupportedType != null && dataOP.SupportedType.IsAssignableFrom((e.Message).GetType())) {
				TraceVerbose(0, Resources.Receiver_MessageReceived, Name, (e.Message).GetType(), e.Connection.Channel);
				lock (queueLock) {
					dataQueue.Enqueue(e.Message);
				}
				Activate();
			} else {
				TraceWarning(0, Resources.Receiver_IncompatibleMessageRejected, Name, (e.Message).GetType());
			}
		}
	}

}
