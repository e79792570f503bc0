/*
 * Accepts incoming streams from a server connection provider and wraps each one in a Connection,
 * which it keeps in a list that is locked on every change. Start hands two callbacks to the
 * provider. Each new stream becomes a Connection whose message, transmission-result and health
 * events are forwarded through the channel's own raise methods. When a connection's destruction is
 * noticed, its stream is cleared, it is disposed and unsubscribed, and it is removed from the
 * list. Stop and disposal stop the provider waiting and send close commands to the listed
 * connections. The isStarted flag makes repeated Start or Stop calls return at once, and a failed
 * wait clears it so Start can run again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace de.torriren.nchannel
{
    public class ServerChannel : ChannelBase
    {
        /// <summary>
        /// Cleared by Stop and by a failed wait for streams, so after either one Start asks the
        /// provider again.
        /// </summary>
        private bool isStarted = false;

        ServerConnectionProviderBase serverConnectionProvider;
        public ServerConnectionProviderBase ServerConnectionProvider
        {
            get { return serverConnectionProvider; }
            private set { serverConnectionProvider = value; }
        }

        public override ConnectionProviderBase ConnectionProvider
        {
            get { return ServerConnectionProvider; }
        }

        /// <summary>
        /// Live connections; reads and changes lock on the list itself because provider callbacks,
        /// destruction notices and public calls all touch it.
        /// </summary>
        private readonly List<Connection> connections = new List<Connection>();

        public IConnection[] Connections
        {
            get
            {
                // Returns a copy, so callers can enumerate it while connections are being added or
                // removed.
                lock (connections) return connections.Cast<IConnection>().ToArray();
            }
        }

        public ServerChannel(IObjectCodec objectCodec, ServerConnectionProviderBase connectionProvider)
            : base(objectCodec)
        {
            ServerConnectionProvider = connectionProvider;
            NCTrace.Verbose(TraceEventIds.ServerChannelCreated, "ServerChannel for {0} created", ServerConnectionProvider);
        }

        public override void Start()
        {
            // A second call while started returns without registering the callbacks with the
            // provider a second time.
            if (isStarted) return;
            NCTrace.Verbose(TraceEventIds.ServerChannelStart, "ServerChannel.Start");
            // The flag is set before the provider is asked, and a later failure callback sets it
            // back to false.
            isStarted = true;
            ServerConnectionProvider.StartWaitingForStreams(
                new StreamCreationHandler(StreamCreationHandler),
                new WaitingForStreamFailedHandler(WaitingForStreamFailedHandler));
        }

        /// <summary>
        /// Runs for each stream the provider delivers. The connection is built with AutoReconnect
        /// off and is subscribed before SetStream, so events raised once the stream is attached
        /// reach the channel. It is added to the list before ConnectionEstablished is raised, so a
        /// handler of that event can already Send to it, because Send checks list membership.
        /// </summary>
        private void StreamCreationHandler(String name, Stream stream, object providerInfo)
        {
            NCTrace.Verbose(TraceEventIds.ServerChannelConnectionEstablished, "ServerChannel new connection established");
            ConnectionSettings connectionSettings = new ConnectionSettings();
            connectionSettings.AutoReconnect = false;
            Connection connection = new Connection(this, name, connectionSettings);
            connection.MessageReceived += new EventHandler<MessageEventArgs>(ConnectionMessageReceived);
            connection.TransmissionResult += new EventHandler<TransmissionResultEventArgs>(ConnectionTransmissionResult);
            connection.Health.HealthChanged += new EventHandler<ConnectionHealthEventArgs>(ConnectionHealthChangedHandler);
            connection.SetStream(stream, providerInfo);
            lock (connections) connections.Add(connection);
            RaiseConnectionEstablished(connection);
        }

        private void ConnectionHealthChangedHandler(object sender, ConnectionHealthEventArgs ea)
        {
            RaiseConnectionHealthChanged(ea);
        }

        private void ConnectionTransmissionResult(object sender, TransmissionResultEventArgs e)
        {
            if (e.Successful)
                NCTrace.Verbose(TraceEventIds.ServerChannelTransmissionSucceeded,"ServerChannel transmission {0} to {1} succeeded", e.TransmissionHandle, e.Connection);
            else
                NCTrace.Verbose(TraceEventIds.ServerChannelTransmissionFailed,"ServerChannel transmission {0} to {1} failed with {2}", e.TransmissionHandle, e.Connection, e.Exception.Message);
            // The cast holds because this handler is only subscribed on Connection objects in
            // StreamCreationHandler.
            RaiseTransmissionResult((Connection)sender, e.TransmissionHandle, e.Exception);
        }

        private void ConnectionMessageReceived(object sender, MessageEventArgs e)
        {
            NCTrace.Verbose(TraceEventIds.ServerChannelMessageReceived, "ServerChannel received transmission from {0}", e.Connection);
            RaiseMessageReceived(e.Connection, e.Message);
        }

        /// <summary>
        /// Ends the started state and reports through StartingFailed, adding a fixed prefix to the
        /// provider's message, for example "Waiting for streams failed with: " plus the message.
        /// </summary>
        private void WaitingForStreamFailedHandler(String message, Exception ex)
        {
            NCTrace.Info(TraceEventIds.ServerChannelStreamCreationFailed, "ServerChannel waiting for stream failed with {0}", message);
            NCTrace.Verbose(TraceEventIds.ServerChannelStreamCreationFailedDetails, "ServerChannel waiting for stream failed with exception\n{0}", ex);
            isStarted = false;
            RaiseStartingFailed("Waiting for streams failed with: " + message, ex);
        }

        /// <summary>
        /// An interruption is only traced here, and the connection stays listed and subscribed.
        /// </summary>
        internal override void NoticeInterruption(Connection connection)
        {
            NCTrace.Verbose(TraceEventIds.ServerChannelNoticedInterruption, "ServerChannel noticed interruption on {0}", connection);
        }

        /// <summary>
        /// Detaches the stream and disposes the connection, then removes the handlers.
        /// Unsubscribing with new delegate instances works because delegates compare equal when
        /// their target and method match. The connection leaves the list before ConnectionDestroyed
        /// is raised, so a Send made during that event is reported as a failed transmission and not
        /// sent.
        /// </summary>
        internal override void NoticeDestruction(Connection connection)
        {
            NCTrace.Verbose(TraceEventIds.ServerChannelNoticedDestruction, "ServerChannel noticed destrution on {0}", connection);
            connection.SetStream(null, null);
            connection.Dispose();
            connection.MessageReceived -= new EventHandler<MessageEventArgs>(ConnectionMessageReceived);
            connection.TransmissionResult -= new EventHandler<TransmissionResultEventArgs>(ConnectionTransmissionResult);
            connection.Health.HealthChanged -= new EventHandler<ConnectionHealthEventArgs>(ConnectionHealthChangedHandler);
            lock (connections) connections.Remove(connection);
            RaiseConnectionDestroyed(connection);
        }

        public override void Stop()
        {
            // Returns at once when not started, which includes the case where a failed wait for
            // streams cleared the flag.
            if (!isStarted) return;
            NCTrace.Verbose(TraceEventIds.ServerChannelStop, "ServerChannel.Stop");
            isStarted = false;
            // The provider stops accepting before the existing connections get their close
            // commands.
            ServerConnectionProvider.StopWaitingForStreams();
            CloseAllConnections();
        }

        public override bool IsStarted
        {
            get { return isStarted; }
        }

        public override int ConnectionCount
        {
            get { return connections.Count; }
        }

        /// <summary>
        /// Null arguments and IConnection objects that are not a Connection throw. A Connection
        /// that is not in this channel's list does not throw. It is reported through
        /// TransmissionResult with a TransmissionException, the same path a failed send takes.
        /// </summary>
        public override void Send(IConnection connection, Object message, Object transmissionHandle)
        {
            if (connection == null) throw new ArgumentNullException("connection");
            if (message == null) throw new ArgumentNullException("message");
            if (transmissionHandle == null) throw new ArgumentNullException("transmissionHandle");
            if (!(connection is Connection))
            {
                throw new ArgumentException("The given connection was not created by this channel.", "connection");
            }
            Connection cConnection = (Connection)connection;
            bool known;
            // Only the membership test holds the lock, and SendMessage runs outside it.
            lock (connections) known = connections.Contains(cConnection);
            if (!known)
            {
                NCTrace.Warning(TraceEventIds.ServerChannelInvalidSendAttempt, "ServerChannel attempt to send over unknown channel {0}.", connection);
                RaiseTransmissionResult(connection, transmissionHandle, new TransmissionException("The connection is not active in the used channel.", null));
            }
            else
            {
                NCTrace.Verbose(TraceEventIds.ServerChannelSend, "ServerChannel.Send({0})", transmissionHandle);
                cConnection.SendMessage(message, transmissionHandle);
            }
        }

        /// <summary>
        /// Throws for a connection this channel does not list. For a listed one it only sends the
        /// close command, and the connection stays listed until NoticeDestruction removes it.
        /// </summary>
        public void CloseConnection(IConnection connection)
        {
            NCTrace.Verbose(TraceEventIds.ServerChannelCloseConnection, "ServerChannel.CloseConnection({0})", connection);
            bool known;
            lock (connections) known = connections.Contains(connection);
            if (!known)
            {
                throw new ArgumentException("Unknown connection.", "connection");
            }
            Connection cConnection = (Connection)connection;
            cConnection.SendCloseCommand();
        }

        public void CloseAllConnections()
        {
            NCTrace.Verbose(TraceEventIds.ServerChannelCloseAllConnections, "ServerChannel.CloseAllConnections()");
            Connection[] conns;
            // The snapshot lets close commands run without holding the lock, and removals made by
            // NoticeDestruction during the loop do not disturb the enumeration.
            lock (connections) conns = connections.ToArray();
            foreach (Connection c in conns)
            {
                // A connection destroyed meanwhile (on another thread) is still listed until its
                // destruction completes.
                if (!c.IsDisposed) c.SendCloseCommand();
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Only when started, it stops the provider waiting and sends a close command to each
        /// listed connection before base disposal runs.
        /// </summary>
        protected override void OnDisposed()
        {
            if (isStarted)
            {
                ServerConnectionProvider.StopWaitingForStreams();
                Connection[] conns;
                lock (connections) conns = connections.ToArray();
                foreach (Connection c in conns)
                {
                    c.SendCloseCommand();
                }
            }
            NCTrace.Verbose(TraceEventIds.ServerChannelDisposed, "ServerChannel for {0} disposed", ServerConnectionProvider);
            base.OnDisposed();
        }

        #endregion
    }
}
