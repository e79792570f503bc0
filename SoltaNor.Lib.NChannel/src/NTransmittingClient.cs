/*
 * Client node that sends each fresh, valid, non-null token from its data input over the channel
 * and checks the server's identification when it arrives. Sending happens in Work after the base
 * class has run. The check runs from MessageReceived, which is subscribed once the base has
 * started the channel.
 */
using de.torriren.nchannel;
using SoltaNor.Core;

namespace SoltaNor.Lib.NChannel
{
    [ResourceNodeInfo("NChannel")]
    public class NTransmittingClient : ClientNodeBase
    {
        private readonly InPort dataIP;

        public NTransmittingClient()
        {
            dataIP = new InPort(this, "data", typeof(object));
            dataIP.CompatibilityChecker = CompatibilityTools.OutPortSerializableCompatibilityChecker;
        }

        public override void Work(TokenSet ts)
        {
            base.Work(ts);

            if (Channel == null) return;

            Token data = ts[dataIP];
            // IsCurrentTokenNew skips repeated tokens, so a value is sent once per arrival rather
            // than once per Work call.
            if (dataIP.IsCurrentTokenNew && data.State == TokenState.Valid && data.Value != null)
            {
                TraceVerbose(0,
                    Properties.Resources.Transmitter_SendingMessage, Name, data.Value);
                if (Channel.Connection != null) Channel.Send(Channel.Connection, data.Value, data.Value);
            }
        }

        protected override void StartChannel()
        {
            base.StartChannel();
            Channel.MessageReceived += ChannelMessageReceivedHandler;
        }

        void ChannelMessageReceivedHandler(object sender, de.torriren.nchannel.MessageEventArgs e)
        {
            if (e.Message is ServerIdentification)
            {
                ServerIdentification si = (ServerIdentification)e.Message;
                TraceVerbose(0,
                    Properties.Resources.Client_ServerIdentificationReceived, e.Connection.Channel, si);
                // The server must carry the Receiving flag (Receiving or Bidirectional); otherwise
                // a warning is traced and the base class is notified.
                if ((si.Typ & ServerTyp.Receiving) != ServerTyp.Receiving)
                {
                    TraceWarning(0,
                        Properties.Resources.Client_IncompatibleServer, si);
                    NotifyWrongServerTyp();
                }
            }
        }
    }
}
