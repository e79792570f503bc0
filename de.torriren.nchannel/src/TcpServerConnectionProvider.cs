/*
 * Listens for TCP connections on a configurable local address and port and hands each accepted
 * connection to a caller-supplied creation handler as a stream, with its TcpClient passed along as
 * provider info. StartWaitingForStreams creates and starts a TcpListener, then
 * AcceptNextConnection begins an asynchronous accept whose completion, AcceptConnectionCallback,
 * either delivers the client and begins the next accept or closes it. The shared active flag is
 * set only after a successful start and cleared by StopWaitingForStreams, and it decides whether
 * callbacks keep accepting. Caught listener errors go to the failed handler instead of
 * propagating, and DisposeStream later releases the stream and its client.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;

namespace de.torriren.nchannel
{
    public class TcpServerConnectionProvider : ServerConnectionProviderBase
    {
        /// <summary>
        /// Read by accept callbacks on other threads; while false, a completed accept is neither
        /// delivered nor followed by another accept.
        /// </summary>
        private bool active = false;
        /// <summary>
        /// Stays null unless set; a null address makes the TcpListener constructor throw
        /// ArgumentNullException, which the ArgumentException branch reports as an invalid
        /// interface address.
        /// </summary>
        private IPAddress localInterfaceAddress = null;
        public IPAddress LocalInterfaceAddress
        {
            get { return localInterfaceAddress; }
            set { localInterfaceAddress = value; }
        }

        /// <summary>
        /// Must lie in 0 to 65535, otherwise the TcpListener constructor throws
        /// ArgumentOutOfRangeException and the start is reported as an invalid port.
        /// </summary>
        int localPort;
        public int LocalPort
        {
            get { return localPort; }
            set { localPort = value; }
        }

        /// <summary>
        /// Null before a successful start, after a failed start and after stopping.
        /// </summary>
        TcpListener listener;
        StreamCreationHandler creationHandler;
        /// <summary>
        /// Kept so the asynchronous accept callback can deliver connections long after
        /// StartWaitingForStreams has returned.
        /// </summary>
        private StreamCreationHandler CreationHandler
        {
            get { return creationHandler; }
            set { creationHandler = value; }
        }

        /// <summary>
        /// Kept for accept failures that happen after StartWaitingForStreams has returned.
        /// </summary>
        WaitingForStreamFailedHandler failedHandler;
        private WaitingForStreamFailedHandler FailedHandler
        {
            get { return failedHandler; }
            set { failedHandler = value; }
        }

        public override string ToString()
        {
            return String.Format("TCP-Server {0}:{1}", LocalInterfaceAddress, LocalPort);
        }

        public override void StartWaitingForStreams(StreamCreationHandler creationHandler, WaitingForStreamFailedHandler failedHandler)
        {
            CreationHandler = creationHandler;
            FailedHandler = failedHandler;

            // ArgumentOutOfRangeException derives from ArgumentException, so its catch must stay
            // first or a bad port would be reported as a bad address.
            try
            {
                NCTrace.Verbose(TraceEventIds.TcpServerConnectionProviderCreatingListener,
                    "TcpServerConnectionProvider creates listener for {0}:{1}.", LocalInterfaceAddress, LocalPort);
                listener = new TcpListener(LocalInterfaceAddress, LocalPort);
                NCTrace.Verbose(TraceEventIds.TcpServerConnectionProviderListenerCreated,
                    "TcpServerConnectionProvider listener for {0}:{1} created.", LocalInterfaceAddress, LocalPort);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                NCTrace.Info(TraceEventIds.TcpServerConnectionProviderInvalidPortNumber,
                    "TcpServerConnectionProvider invalid local port number {0}", LocalPort);
                FailedHandler("Invalid port number.", ex);
                return;
            }
            catch (ArgumentException ex)
            {
                NCTrace.Info(TraceEventIds.TcpServerConnectionProviderInvalidPortNumber,
                    "TcpServerConnectionProvider invalid local port number {0}.", LocalPort);
                FailedHandler("Invalid local interface address.", ex);
                return;
            }
            // Tracks whether Start succeeded, because a SocketException from Start is reported but
            // does not return early.
            bool listenerStarted = false;
            try
            {
                NCTrace.Verbose(TraceEventIds.TcpServerConnectionProviderStartingListener,
                    "TcpServerConnectionProvider starts listening to {0}:{1}.", LocalInterfaceAddress, LocalPort);
                listener.Start();
                listenerStarted = true;
                NCTrace.Verbose(TraceEventIds.TcpServerConnectionProviderStartingListenerSucceeded,
                    "TcpServerConnectionProvider listening to {0}:{1}.", LocalInterfaceAddress, LocalPort);
            }
            catch (SocketException ex)
            {
                NCTrace.Info(TraceEventIds.TcpServerConnectionProviderStartingListenerFailed,
                    "TcpServerConnectionProvider failed listening to {0}:{1} with {2}.",
                    LocalInterfaceAddress, LocalPort, ex.SocketErrorCode);
                FailedHandler("Failed to listen for new connections.", ex);
            }

            if (listenerStarted)
            {
                active = true;
                // The first accept is begun only after the listener is started and active is set,
                // so the callback never sees active false for a live start.
                AcceptNextConnection();
            }
            else
            {
                // Clearing the field lets a later StopWaitingForStreams skip stopping a listener
                // that never started.
                listener = null;
            }
        }

        public override void StopWaitingForStreams()
        {
            // Cleared before stopping so an accept completing during or after Stop closes its
            // client instead of delivering it or beginning another accept.
            active = false;
            if (listener != null)
            {
                try
                {
                    NCTrace.Verbose(TraceEventIds.TcpServerConnectionProviderStoppingListener,
                        "TcpServerConnectionProvider stops listening to {0}:{1}.", LocalInterfaceAddress, LocalPort);
                    // Stopping closes the listening socket; a pending accept then completes in
                    // AcceptConnectionCallback, whose failure branches end without another accept
                    // because active is already false.
                    listener.Stop();
                    NCTrace.Verbose(TraceEventIds.TcpServerConnectionProviderStoppingListenerSucceeded,
                        "TcpServerConnectionProvider stopped listening to {0}:{1}.", LocalInterfaceAddress, LocalPort);
                }
                catch (SocketException ex)
                {
                    NCTrace.Warning(TraceEventIds.TcpServerConnectionProviderStoppingListenerFailed,
                        "TcpServerConnectionProvider error while stopping listener on {0}:{1} with {2}.",
                        LocalInterfaceAddress, LocalPort, ex.SocketErrorCode);
                    NCTrace.Verbose(TraceEventIds.TcpServerConnectionProviderStoppingListenerFailedDetails,
                        "TcpServerConnectionProvider error while stopping listener on {0}:{1} with SocketException:\n{2}",
                        LocalInterfaceAddress, LocalPort, ex);
                }
                listener = null;
            }
        }

        /// <summary>
        /// Begins one asynchronous accept; the listener itself is passed as state so the callback
        /// ends the accept on the same instance even if the field is cleared meanwhile. An
        /// ObjectDisposedException here means the listener was already stopped and is only traced,
        /// not reported.
        /// </summary>
        private void AcceptNextConnection()
        {
            try
            {
                NCTrace.Verbose(TraceEventIds.TcpServerConnectionProviderBeginAcceptConnection,
                    "TcpServerConnectionProvider begin accepting connection at {0}:{1}.", LocalInterfaceAddress, LocalPort);
                listener.BeginAcceptTcpClient(new AsyncCallback(AcceptConnectionCallback), listener);
                NCTrace.Verbose(TraceEventIds.TcpServerConnectionProviderBeginAcceptConnectionSuceeded,
                    "TcpServerConnectionProvider begin accept connection succeeded at {0}:{1}.", LocalInterfaceAddress, LocalPort);
            }
            catch (SocketException ex)
            {
                NCTrace.Info(TraceEventIds.TcpServerConnectionProviderBeginAcceptConnectionFailed,
                    "TcpServerConnectionProvider begin accept connection at {0}:{1} failed with {2}.",
                    LocalInterfaceAddress, LocalPort, ex.SocketErrorCode);
                FailedHandler("Failed to listen for next connection.", ex);
            }
            catch (ObjectDisposedException)
            {
                NCTrace.Verbose(TraceEventIds.TcpServerConnectionProviderListenerDisposed,
                    "TcpServerConnectionProvider tried begin accept connection on disposed listener at {0}:{1}.",
                    LocalInterfaceAddress, LocalPort);
            }
        }

        /// <summary>
        /// Runs once per begun accept, typically on a thread-pool thread.
        /// </summary>
        private void AcceptConnectionCallback(IAsyncResult result)
        {
            System.Diagnostics.Debug.Assert(result.AsyncState is TcpListener,
                "Async result in AcceptConnectionCallback is no TcpListener.");
            TcpListener listener = (TcpListener)result.AsyncState;
            TcpClient client;
            try
            {
                NCTrace.Verbose(TraceEventIds.TcpServerConnectionProviderAcceptConnectionCallback,
                    "TcpServerConnectionProvider finishing accept connection at {0}:{1}.", LocalInterfaceAddress, LocalPort);
                client = listener.EndAcceptTcpClient(result);
                NCTrace.Verbose(TraceEventIds.TcpServerConnectionProviderAcceptConnectionSucceeded,
                    "TcpServerConnectionProvider connection accepted at {0}:{1} from {2}.",
                    LocalInterfaceAddress, LocalPort, client.Client.RemoteEndPoint.ToString());
            }
            catch (ObjectDisposedException)
            {
                NCTrace.Verbose(TraceEventIds.TcpServerConnectionProviderListenerDisposed,
                    "TcpServerConnectionProvider tried finishing accept connection on disposed listener at {0}:{1}.",
                    LocalInterfaceAddress, LocalPort);
                return;
            }
            catch (SocketException ex)
            {
                NCTrace.Warning(TraceEventIds.TcpServerConnectionProviderAcceptConnectionFailed,
                    "TcpServerConnectionProvider accept connection at {0}:{1} failed({2}).",
                    LocalInterfaceAddress, LocalPort, ex.SocketErrorCode);
                NCTrace.Verbose(TraceEventIds.TcpServerConnectionProviderAcceptConnectionFailed,
                    "TcpServerConnectionProvider accept connection at {0}:{1} failed with socket exception.\n{2}",
                    LocalInterfaceAddress, LocalPort, ex);
                // A failure on one incoming connection does not end listening: another accept is
                // begun while the provider is still active.
                if (active)
                {
                    AcceptNextConnection();
                }
                return;
            }
            if (active)
            {
                CreationHandler(client.Client.RemoteEndPoint.ToString(), client.GetStream(), client);
                AcceptNextConnection();
            }
            else
            {
                // Reached when a connection completes after StopWaitingForStreams; the client is
                // closed here since no handler will own it.
                NCTrace.Verbose(TraceEventIds.TcpServerConnectionProviderClosingLastMinuteConnection,
                    "TcpServerConnectionProvider closing last minute client connection at {0}:{1} after connection provider was stopped.",
                    LocalInterfaceAddress, LocalPort);
                client.Close();
            }
        }

        /// <summary>
        /// Every instance returns the same shared TcpErrorInterpreter.
        /// </summary>
        public override IErrorInterpreter ErrorInterpreter
        {
            get
            {
                return TcpErrorInterpreter.Instance;
            }
        }

        /// <summary>
        /// providerInfo must be the TcpClient passed to the creation handler, otherwise the cast
        /// throws InvalidCastException; the stream is disposed first, then the client is closed.
        /// </summary>
        public override void DisposeStream(Stream stream, object providerInfo)
        {
            NCTrace.Verbose(TraceEventIds.TcpServerConnectionProviderDisposingStream,
                "TcpServerConnectionProvider disposing stream");
            TcpClient client = (TcpClient)providerInfo;
            stream.Dispose();
            client.Close();
        }
    }
}
