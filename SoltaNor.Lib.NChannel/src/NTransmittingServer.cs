/*
 * Server node that broadcasts each fresh, valid, non-null token from its data input to every
 * connection the channel holds, and identifies itself to clients as a transmitting server.
 */
using de.torriren.nchannel;
using SoltaNor.Core;

namespace SoltaNor.Lib.NChannel
{
    [ResourceNodeInfo("NChannel")]
    public class NTransmittingServer : ServerNodeBase
    {
        private readonly ServerIdentification serverId =
            new ServerIdentification() { Name = "NChannel Server Node", Typ = ServerTyp.Transmitting };

        protected override ServerIdentification ServerId
        {
            get { return serverId; }
        }

        private readonly InPort dataIP;

        public NTransmittingServer()
        {
            dataIP = new InPort(this, "data", typeof(object));
            dataIP.CompatibilityChecker = CompatibilityTools.OutPortSerializableCompatibilityChecker;
        }

        public override void Work(TokenSet ts)
        {
            base.Work(ts);

            // Work does nothing until the base class has created a channel.
            if (Channel == null) return;

            Token data = ts[dataIP];
            if (dataIP.IsCurrentTokenNew && data.State == TokenState.Valid && data.Value != null)
            {
                TraceVerbose(0,
                    Properties.Resources.Transmitter_SendingMessage, Name, data.Value);
                // Connections are enumerated at send time, so a client that connects later
                // receives only later values; with no connections nothing is sent.
                foreach (var c in Channel.Connections)
                    Channel.Send(c, data.Value, data.Value);
            }
        }
    }
}
