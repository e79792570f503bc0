/*
 * Maps TCP failures to the library's error categories. Transmission and reception errors both go
 * through one shared routine, which inspects the SocketException wrapped inside an IOException: a
 * timeout becomes Timeout, a reset becomes Interruption, and any other code becomes Destruction. A
 * separate internal helper sorts socket error codes into temporary or permanent unavailability for
 * stream creation. One lazily created instance is exposed through Instance, and the class holds no
 * other state.
 */
using System.Net.Sockets;
using System.IO;

namespace de.torriren.nchannel
{
    class TcpErrorInterpreter : IErrorInterpreter
    {
        #region Singleton

        private static TcpErrorInterpreter instance;

        public static TcpErrorInterpreter Instance
        {
            get
            {
                // Creates the instance on first access and returns that same instance on later
                // calls.
                if (instance == null) instance = new TcpErrorInterpreter();
                return instance;
            }
        }

        #endregion

        #region IErrorInterpreter Members

        public ErrorInterpretation InterpretTransmissionError(IOException ex)
        {
            return GetInterpretation(ex);
        }

        public ErrorInterpretation InterpretReceptionError(IOException ex)
        {
            return GetInterpretation(ex);
        }

        /// <summary>
        /// Both directions share this mapping, so a given socket error is classified the same way
        /// on either side; for example, ConnectionRefused yields Destruction whether it happens
        /// while sending or receiving.
        /// </summary>
        private static ErrorInterpretation GetInterpretation(IOException ex)
        {
            if (ex.InnerException is SocketException)
            {
                var e = (SocketException)ex.InnerException;
                NCTrace.Verbose(TraceEventIds.TcpErrorInterpreter, "TcpErrorInterpreter interpreting {0} {1}", e.SocketErrorCode, e.Message);
                switch (e.SocketErrorCode)
                {
                    case SocketError.TimedOut:
                        return new ErrorInterpretation(StreamErrorType.Timeout, "Timeout", e);
                    case SocketError.ConnectionReset:
                        return new ErrorInterpretation(StreamErrorType.Interruption, "Connection reseted.", e);
                    case SocketError.ConnectionRefused:
                        return new ErrorInterpretation(StreamErrorType.Destruction, "Connection refused.", e);
                    default:
                        return new ErrorInterpretation(StreamErrorType.Destruction, "Socket Error: " + e.Message, e);
                }
            }
            // Without a wrapped SocketException there is no error code to inspect, so the outer
            // exception is kept and the failure is treated as destructive.
            return new ErrorInterpretation(StreamErrorType.Destruction, "Unknown error: " + ex.Message, ex);
        }

        #endregion

        #region Internal API

        /// <summary>
        /// Only the six listed codes count as temporary; for example, HostUnreachable gives
        /// TemporaryUnavailability, and every other code gives PermanentUnavailability.
        /// </summary>
        internal static StreamCreationErrorType GetErrorType(SocketError error)
        {
            switch (error)
            {
                case SocketError.Interrupted:
                case SocketError.ConnectionReset:
                case SocketError.TimedOut:
                case SocketError.ConnectionRefused:
                case SocketError.HostDown:
                case SocketError.HostUnreachable:
                    return StreamCreationErrorType.TemporaryUnavailability;
                default:
                    return StreamCreationErrorType.PermanentUnavailability;
            }
        }

        #endregion
    }
}
