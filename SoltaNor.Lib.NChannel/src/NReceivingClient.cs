/*
 * Client node that receives objects over NChannel and emits each one as a token on its data
 * output. The channel's message handler checks any server identification, filters other messages
 * by the output's supported type, queues matches and calls Activate. Work then hands out one
 * queued message per run and sets Reactivate while more remain.
 */
using System.Collections.Generic;
using SoltaNor.Core;
using SoltaNor.Lib.NChannel.Properties;
using de.torriren.nchannel;

namespace SoltaNor.Lib.NChannel {
	[ResourceNodeInfo("NChannel")]
	public class NReceivingClient : ClientNodeBase {

		private readonly OutPort dataOP;
		/// <summary>
		/// Filled by the message handler and drained by Work, so every access holds queueLock.
		/// </summary>
		private readonly Queue<object> dataQueue = new Queue<object>();
		private readonly object queueLock = new object();
		private Stream stream;
		private long streamIndex;

		public NReceivingClient() {

			// Ports
			var dataPortTypeProvider = new MirrorDataTypeProvider();
			dataOP = new OutPort(this, "data", dataPortTypeProvider);
			dataPortTypeProvider.OutPort = dataOP;
			dataOP.CompatibilityChecker = CompatibilityTools.InPortAnyCompatibilityChecker;
			dataOP.ConnectionChange += DataOutPortConnectionChangeHandler;

		}

		private void DataOutPortConnectionChangeHandler(Port port, int count) {
			// While nothing is connected the output accepts any input; once a connection exists,
			// the checker is cleared.
			dataOP.CompatibilityChecker = count == 0 ? CompatibilityTools.InPortAnyCompatibilityChecker : null;
		}

		public override void Work(TokenSet ts) {
			base.Work(ts);
			if (Channel == null) return;
			// At most one message is emitted per run, tagged with the current stream and a rising
			// index. Three queued messages take three runs, and the first two leave Reactivate
			// set.
			lock (queueLock) {
				if (dataQueue.Count > 0) {
					dataOP.UpdateToken(dataQueue.Dequeue(),
						TokenState.Valid, stream, streamIndex++);
				}
				if (dataQueue.Count > 0) Reactivate = true;
			}
		}

		protected override void StartChannel() {
			base.StartChannel();
			// Subscribes to messages once the base has created the channel, and opens a fresh
			// Stream for the tokens that follow.
			Channel.MessageReceived += ChannelMessageReceivedHandler;
			stream = new Stream(this, "NChannel Client");
		}

		private void ChannelMessageReceivedHandler(object sender, MessageEventArgs e) {
			if (e.Message == null) return;
			// There are three outcomes: a server identification is only checked, never emitted; a
			// message assignable to the output's type is queued; anything else, including any
			// message while that type is null, is logged and dropped.
			if (e.Message is ServerIdentification) {
				var sId = (ServerIdentification) e.Message;
				TraceVerbose(0, Resources.Client_ServerIdentificationReceived, e.Connection.Channel, sId);
				// A server whose Typ lacks the Transmitting flag is marked as the wrong server
				// type.
				if ((sId.Typ & ServerTyp.Transmitting) != ServerTyp.Transmitting) {
					TraceWarning(0, Resources.Client_IncompatibleServer, sId);
					NotifyWrongServerTyp();
				}
			} else if (dataOP.SupportedType != null && dataOP.SupportedType.IsAssignableFrom((e.Message).GetType())) {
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
