/*
 * Keeps one client-side connection and feeds it streams obtained from the client connection
 * provider, replacing a stream after creation errors, interruptions or, if enabled, a close. Start
 * builds the Connection, subscribes to its message, transmission and health events and requests a
 * stream. CreationHandler and CreationErrorHandler are the provider's callbacks: one attaches the
 * stream, the other retries after the connection's wait interval or reports failure.
 * NoticeInterruption and NoticeDestruction handle a dying stream, and DestroyConnection is the one
 * teardown path for Stop, disposal and unrecoverable ends. The VERBOSE define keeps this file's
 * NCTrace.Verbose calls compiled in.
 */
#define VERBOSE
using System;
using System.IO;

namespace de.torriren.nchannel
{
	public class ClientChannel : ChannelBase
	{
		/// <summary>
		/// The single connection. It is null before Start and after DestroyConnection, which is
		/// exactly what IsStarted and ConnectionCount test.
		/// </summary>
		private Connection currentConn;
		/// <summary>
		/// Lets ConnectionEstablished fire once per Start, although CreationHandler runs again for
		/// every reconnected stream.
		/// </summary>
		private bool currentConnAnnounced;

        private ClientConnectionProviderBase _ClientConnectionProvider;
        public ClientConnectionProviderBase ClientConnectionProvider { get { return _ClientConnectionProvider; } private set { _ClientConnectionProvider = value; } }

		public override ConnectionProviderBase ConnectionProvider
        {
			get { return ClientConnectionProvider; }
		}
		
		public IConnection Connection{ get { return currentConn; } }

		/// <summary>
		/// When true, a connection whose health reports closed is revived in NoticeDestruction
		/// instead of destroyed; it defaults to false.
		/// </summary>
		public bool ReconnectClosedConnection{ get; set; }

		/// <summary>
		/// Guards Start and Stop against repeated calls. DestroyConnection clears it, so Start can
		/// run again after any teardown.
		/// </summary>
		private bool started = false;

        public ClientChannel(IObjectCodec objectCodec, ClientConnectionProviderBase connectionProvider)
            :base(objectCodec)
		{
			ClientConnectionProvider = connectionProvider;
			NCTrace.Verbose(TraceEventIds.ClientChannelCreated,
				        "ClientChannel for {0} created",
				        ClientConnectionProvider);
		}

        public override void Start()
        {
            NCTrace.Verbose(TraceEventIds.ClientChannelStart, "ClientChannel.Start");
            if (started)
            {
                return;
            }
            started = true;
            // Every connection this channel creates gets AutoReconnect enabled.
            ConnectionSettings currentConnSettings = new ConnectionSettings()
            {
                AutoReconnect = true
            };
			currentConn = new Connection(this,
			                             ClientConnectionProvider.GetConnectionName(),
			                             currentConnSettings);
			// Reset so that the first stream attached to this new connection raises
			// ConnectionEstablished.
			currentConnAnnounced = false;
			currentConn.MessageReceived += ConnectionMessageReceived;
			currentConn.TransmissionResult += ConnectionTransmissionResult;
			currentConn.Health.HealthChanged += ConnectionHealthChangedHandler;

			// The connection exists but has no stream until the provider calls CreationHandler;
			// failures arrive in CreationErrorHandler instead.
			ClientConnectionProvider.RequestNewStreamFor(CreationHandler, CreationErrorHandler);
		}
		
        #region Evaluation of Events from currentConn

		private void ConnectionHealthChangedHandler(object sender, ConnectionHealthEventArgs ea)
        {
			RaiseConnectionHealthChanged(ea);
		}

		/// <summary>
		/// Attaches each new stream to the same Connection object, so after a reconnect listeners
		/// keep their reference and see no second ConnectionEstablished.
		/// </summary>
		private void CreationHandler(string name, Stream stream, object providerInfo)
        {
			currentConn.SetStream(stream, providerInfo);
			if (!currentConnAnnounced)
            {
				currentConnAnnounced = true;
				RaiseConnectionEstablished(currentConn);
			}
		}
		
		/// <summary>
		/// The summary goes to Info and the details to Verbose. The connection's health then
		/// decides from the error type whether to retry. Without a retry, StartingFailed is raised
		/// and currentConn is left in place.
		/// </summary>
		private void CreationErrorHandler(StreamCreationErrorType type, 
		                                  string message, Exception exception)
        {
			NCTrace.Info(TraceEventIds.ClientChannelStreamCreationError,
				     "ClientChannel error ({0}) while requesting stream from {1}",
					type, ConnectionProvider);

			NCTrace.Verbose(TraceEventIds.ClientChannelStreamCreationErrorDetails, 
				"ClientChannel error while requesting stream from {0}: {1} ({2})\n{3}",
				ConnectionProvider, message, type, exception);

			if (currentConn.ReconnectAtStreamCreationError(type))
            {
				NCTrace.Info(TraceEventIds.ClientChannelInitiatingReconnect,
							 "ClientChannel initiates reconnect to {0} after {1}ms.",
							 ClientConnectionProvider,
							 currentConn.Health.StreamCreationErrorProtocolState.CurrentWaitInterval);
				// The same two callbacks are passed again, so repeated failures loop through this
				// handler until ReconnectAtStreamCreationError returns false.
				currentConn.RunAfterStreamCreationErrorWaitInterval(() => ClientConnectionProvider
				                                                .RequestNewStreamFor(CreationHandler,
				                                                                     CreationErrorHandler));
			}
			else
            {
				RaiseStartingFailed(string.Format("Initiating the connection failed with: {0}",
				                                  message),
				                    exception);
			}
		}

		private void ConnectionTransmissionResult(object sender, TransmissionResultEventArgs e)
        {
			// The failure branch reads e.Exception.Message, so an unsuccessful result is expected
			// to carry an exception.
			if (e.Successful)
				NCTrace.Verbose(TraceEventIds.ClientChannelTransmissionSucceeded,
				                "ClientChannel transmission {0} to {1} succeeded",
				                e.TransmissionHandle, ConnectionProvider);
            else
				NCTrace.Verbose(TraceEventIds.ClientChannelTransmissionFailed,
				                "ClientChannel transmission {0} to {1} failed with {2}",
				                e.TransmissionHandle, ConnectionProvider, e.Exception.Message);

			// Listeners receive currentConn, not the event's sender.
			RaiseTransmissionResult(currentConn, 
			                        e.TransmissionHandle,
			                        e.Exception);
		}

		private void ConnectionMessageReceived(object sender, MessageEventArgs e)
        {
			NCTrace.Verbose(TraceEventIds.ClientChannelMessageReceived,
			                "ClientChannel received transmission from {0}",
			                e.Connection);
			RaiseMessageReceived(currentConn, e.Message);
		}

        #endregion Evaluation of Events from currentConn

		#region Connection life cycle (die part) handling
	
		/// <summary>
		/// Clears the stream on currentConn rather than on the passed conn. It then schedules a new
		/// stream request after the interruption wait interval, keeping the connection object
		/// alive.
		/// </summary>
		internal override void NoticeInterruption(Connection conn)
        {
			NCTrace.Verbose(TraceEventIds.ClientChannelNoticedInterruption,
				        "ClientChannel noticed interruption on {0}",
				        conn);
			currentConn.SetStream(null, null);
			currentConn.RunAfterInterruptionWaitInterval(() => ClientConnectionProvider
			                                             .RequestNewStreamFor(CreationHandler, 
			                                                                  CreationErrorHandler));
		}

		internal override void NoticeDestruction(Connection conn)
        {
			// A closed connection is revived only when ReconnectClosedConnection is set; a closed
			// one without it, or any other destruction, is torn down.
			if (conn.Health.IsClosed)
            {
				NCTrace.Verbose(TraceEventIds.ClientChannelNoticedConnectionClosed,
					        "ClientChannel noticed end of {0}", conn);
				if (ReconnectClosedConnection)
                {
					NCTrace.Verbose(TraceEventIds.ClientChannelReconnectClosedConnection,
					                "ClientChannel reconnect {0} because of ReconnectClosedConnection setting.",
					                conn);
					// The steps run in order: drop the stream, clear the closed flag, reset
					// health, then schedule the request. The revived connection thus starts with
					// fresh health state.
					conn.SetStream(null, null);
					conn.Health.IsClosed = false;
					conn.ResetHealth();
					conn.RunAfterInterruptionWaitInterval(() => ClientConnectionProvider
					                                      .RequestNewStreamFor(CreationHandler, 
					                                                           CreationErrorHandler));
				}
                else
                {
					DestroyConnection();
				}
			}
			else
            {
				NCTrace.Verbose(TraceEventIds.ClientChannelNoticedDestruction,
				                "ClientChannel noticed destruction of {0}",
				                conn);
				DestroyConnection();
			}
		}

		/// <summary>
		/// Expects currentConn to be non-null. started is cleared first, then the connection is
		/// disposed and unsubscribed and currentConn is nulled. Only after that is
		/// ConnectionDestroyed raised with the saved reference, so handlers already see the channel
		/// as not started.
		/// </summary>
		private void DestroyConnection()
        {
			started = false;
			NCTrace.Verbose(TraceEventIds.ClientChannelDisposeConnection,
                "ClientChannel disposing connection {0}.", currentConn);
			currentConn.Dispose();
			currentConn.MessageReceived -= ConnectionMessageReceived;
			currentConn.TransmissionResult -= ConnectionTransmissionResult;
			currentConn.Health.HealthChanged -= ConnectionHealthChangedHandler;
			Connection destroyedConn = currentConn;
			currentConn = null;
			RaiseConnectionDestroyed(destroyedConn);
		}
		
		#endregion Connection life cycle (die part) handling


		public override void Stop()
        {
            NCTrace.Verbose(TraceEventIds.ClientChannelStop, "ClientChannel.Stop");
            // Does nothing unless Start ran and no teardown has happened since.
            if (!started)
            {
                return;
            }
            DestroyConnection();
		}

		public override bool IsStarted
        {
            // Depends on currentConn rather than the started flag.
            get { return currentConn != null; }
		}

		public override int ConnectionCount
        {
            get { return currentConn == null ? 0 : 1; }
		}

		/// <summary>
		/// Convenience overload for the single connection; throws InvalidOperationException before
		/// Start or after teardown.
		/// </summary>
		public void Send(object message, object transmissionHandle)
        {
			if (currentConn == null)
            {
				throw new InvalidOperationException("No connection established in this channel.");
			}
			Send(currentConn, message, transmissionHandle);
		}

		public override void Send(IConnection connection, object message, object transmissionHandle)
        {
			if (connection == null)
				throw new ArgumentNullException("connection");
			if (message == null)
				throw new ArgumentNullException("message");
			if (transmissionHandle == null)
				throw new ArgumentNullException("transmissionHandle");
			// Only Connection instances are accepted, since SendMessage lives on that class and
			// not on IConnection.
			if (!(connection is Connection))
            {
				throw new ArgumentException("The given connection was not created by this channel.",
				                            "connection");
			}

			Connection conn = (Connection)connection;
			NCTrace.Verbose(TraceEventIds.ClientChannelSend,
				        "ClientChannel.Send({0})",
				        transmissionHandle);
			conn.SendMessage(message, transmissionHandle);

		}
		

		protected override void OnDisposed()
        {
			// The IsDisposed check skips DestroyConnection when the connection was already
			// disposed elsewhere.
			if (currentConn != null && !currentConn.IsDisposed)
            {
				DestroyConnection();
			}
			NCTrace.Verbose(TraceEventIds.ClientChannelDisposed, 
				        "ClientChannel for {0} disposed",
				        ClientConnectionProvider);
			base.OnDisposed();
		}
	}
}
