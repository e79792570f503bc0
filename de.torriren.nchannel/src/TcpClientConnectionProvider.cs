/*
 * Opens client TCP connections to HostName and Port for a channel. RequestNewStreamFor starts an
 * asynchronous connect and passes a CreationHandle as state; ConnectCallback completes it and
 * hands the network stream, with the TcpClient as provider info, to the caller's creation handler.
 * Socket errors are mapped to temporary or permanent unavailability by TcpErrorInterpreter, while
 * invalid arguments and security errors are always reported as permanent. connectAsyncResult marks
 * a pending attempt, and DisposeStream later closes the stream and its TcpClient.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Security;

namespace de.torriren.nchannel
{
    
    
    public class TcpClientConnectionProvider : ClientConnectionProviderBase
    {
        
        
        
        /// <summary>
        /// Non-null only while a connect is pending; cleared before either handler is invoked, so a
        /// handler can start the next attempt without tripping the assert in RequestNewStreamFor.
        /// </summary>
        private IAsyncResult connectAsyncResult;
        
        
        
        
        /// <summary>
        /// State object carried through BeginConnect, so the callback knows which client to finish
        /// and whose handlers to call.
        /// </summary>
        private class CreationHandle
        {
            private TcpClient client;
            private StreamCreationHandler creationHandler;
            private StreamCreationErrorHandler creationErrorHandler;

            
            
            
            public TcpClient Client
            {
                get { return client; }
                private set { client = value; }
            }
            
            
            
            
            public StreamCreationHandler CreationHandler
            {
                get { return creationHandler; }
                private set { creationHandler = value; }
            }
            
            
            
            
            public StreamCreationErrorHandler CreationFailedHandler
            {
                get { return creationErrorHandler; }
                private set { creationErrorHandler = value; }
            }

            public CreationHandle(TcpClient client, StreamCreationHandler creationHandler, StreamCreationErrorHandler creationErrorHandler)
            {
                Client = client;
                CreationHandler = creationHandler;
                CreationFailedHandler = creationErrorHandler;
            }
        }

        
        
        
        
        private string hostName;

        
        
        
        /// <summary>
        /// Read at each connect attempt and in GetConnectionName, so a change takes effect on the
        /// next attempt.
        /// </summary>
        public string HostName
        {
            get { return hostName; }
            set { hostName = value; }
        }
        
        
        
        
        private int port;

        
        
        
        /// <summary>
        /// A value outside the valid TCP port range makes BeginConnect throw, and the attempt is
        /// then reported as permanent unavailability.
        /// </summary>
        public int Port
        {
            get { return port; }
            set { port = value; }
        }

        
        
        
        /// <summary>
        /// For example, HostName "localhost" and Port 5000 give "localhost:5000", which is also the
        /// name handed to the creation handler.
        /// </summary>
        public override string GetConnectionName()
        {
            return string.Format("{0}:{1}", HostName, Port);
        }

        
        
        
        public override string ToString()
        {
            return "TCP-Client " + GetConnectionName();
        }

        
        
        
        
        
        
        
        
        
        
        /// <summary>
        /// Starts one connect attempt and returns immediately. Errors thrown synchronously by
        /// BeginConnect are reported through creationErrorHandler on the calling thread; otherwise
        /// the outcome arrives later in ConnectCallback.
        /// </summary>
        public override void RequestNewStreamFor(
            StreamCreationHandler creationHandler,
            StreamCreationErrorHandler creationErrorHandler
            )
        {
            Debug.Assert(connectAsyncResult == null, "Possible multiple parallel connection attempts.");

            TcpClient client = new TcpClient();
            try
            {
                NCTrace.Verbose(TraceEventIds.TcpClientConnectionProviderBeginConnect, "TcpClientConnectionProvider begin connecting to {0}:{1}.", HostName, Port);
                connectAsyncResult = client.BeginConnect(
                    HostName, Port,
                    new AsyncCallback(ConnectCallback),
                    new CreationHandle(client, creationHandler, creationErrorHandler));
                NCTrace.Verbose(TraceEventIds.TcpClientConnectionProviderBeginConnectSucceeded, "TcpClientConnectionProvider connecting to {0}:{1}.", HostName, Port);
            }
            catch (ArgumentOutOfRangeException e)
            {
                // This catch precedes the ArgumentException one because
                // ArgumentOutOfRangeException derives from it; TcpClient throws it for a port
                // outside the valid range.
                NCTrace.Info(TraceEventIds.TcpClientConnectionProviderInvalidPortNumber, "TcpClientConnectionProvider invalid host port number {0}.\n{1}", Port, e);
                creationErrorHandler.Invoke(StreamCreationErrorType.PermanentUnavailability, "The port number is invalid.", e);
            }
            catch (ArgumentException e)
            {
                NCTrace.Info(TraceEventIds.TcpClientConnectionProviderInvalidHost, "TcpClientConnectionProvider invalid host {0}.\n{1}", HostName, e);
                creationErrorHandler.Invoke(StreamCreationErrorType.PermanentUnavailability, "The host is invalid.", e);
            }
            catch (SecurityException e)
            {
                NCTrace.Warning(TraceEventIds.TcpClientConnectionProviderSecurityException, "TcpClientConnectionProvider failed connecting to {0}:{1} with a SecurityException.\n{2}", HostName, Port, e);
                creationErrorHandler.Invoke(StreamCreationErrorType.PermanentUnavailability, "Missing priviledge to begin network connection.", e);
            }
            catch (SocketException e)
            {
                NCTrace.Warning(TraceEventIds.TcpClientConnectionProviderConnectFailed, "TcpClientConnectionProvider failed connecting to {0}:{1} with {2}.\n{3}", HostName, Port, e.SocketErrorCode, e);
                // Socket errors are classified by error code, so some of them are reported as
                // temporary and can lead to a retry.
                creationErrorHandler.Invoke(TcpErrorInterpreter.GetErrorType(e.SocketErrorCode),
                    string.Format("Connection attempt failed with {0}.", e.SocketErrorCode), e);
            }
            catch (ObjectDisposedException e)
            {
                Debug.Fail("Socket disposed at BeginConnect call on TcpClient:\n" + e.Message);
            }
        }

        
        
        
        
        /// <summary>
        /// Completes the asynchronous connect. EndConnect throws a SocketException when the
        /// connection failed; the client is then closed and the failure reported with the mapped
        /// error type. On success the stream and the client go to the creation handler.
        /// </summary>
        private void ConnectCallback(IAsyncResult result)
        {
            Debug.Assert(result.AsyncState is CreationHandle, "The IAsyncResult of the ConnectCallback does not have the right state object.");
            CreationHandle handle = (CreationHandle)result.AsyncState;
            TcpClient client = handle.Client;

            try
            {
                NCTrace.Verbose(TraceEventIds.TcpClientConnectionProviderConnectCallback, "TcpClientConnectionProvider finishing connecting to {0}:{1}.", HostName, Port);                
                client.EndConnect(result);
                NCTrace.Verbose(TraceEventIds.TcpClientConnectionProviderConnectSuceeded, "TcpClientConnectionProvider connecting to {0}:{1} succeeded.", HostName, Port);
            }
            catch (SocketException e)
            {
                NCTrace.Info(TraceEventIds.TcpClientConnectionProviderConnectFailed, "TcpClientConnectionProvider failed connecting to {0}:{1} with {2}.", HostName, Port, e.SocketErrorCode);
                // Closing the unused client releases its socket before the failure is reported.
                client.Close();
                connectAsyncResult = null;
                handle.CreationFailedHandler.Invoke(
                    TcpErrorInterpreter.GetErrorType(e.SocketErrorCode),
                    string.Format("Failed to establish a connection because of {0}.", e.SocketErrorCode),
                    e);
                return;
            }
            catch (ObjectDisposedException e)
            {
                Debug.Fail("Socket disposed at EndConnect call on TcpClient:\n" + e.Message);
            }
            catch (InvalidOperationException e)
            {
                Debug.Fail("Invalid EndConnect call on TcpClient:\n" + e.Message);
            }
            
            connectAsyncResult = null;
            // The TcpClient is passed as provider info; Connection stores it and gives it back to
            // DisposeStream when the stream is replaced.
            handle.CreationHandler.Invoke(GetConnectionName(), client.GetStream(), client);
        }

        
        
        
        /// <summary>
        /// Connection uses this shared interpreter to classify transmission and reception
        /// IOExceptions from these streams.
        /// </summary>
        public override IErrorInterpreter ErrorInterpreter
        {
            get { return TcpErrorInterpreter.Instance; }
        }

        
        
        
        
        
        
        
        
        /// <summary>
        /// Expects providerInfo to be the TcpClient passed out by ConnectCallback; any other type
        /// makes the cast throw. The stream is disposed before its client is closed.
        /// </summary>
        public override void DisposeStream(Stream stream, object providerInfo)
        {
            NCTrace.Verbose(TraceEventIds.TcpClientConnectionProviderDisposingStream, "TcpClientConnectionProvider disposing stream");
            TcpClient client = (TcpClient) providerInfo;
            stream.Dispose();
            client.Close();
        }
    }
}
