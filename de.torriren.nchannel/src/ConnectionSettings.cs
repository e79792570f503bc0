using System;
namespace de.torriren.nchannel
{
    /// <summary>
    /// A container of error protocols to handle connection level errors.
    /// These errors occur directly at the connection, 
    /// and do not belong to a channel.
    /// </summary>
    public class ConnectionSettings
    {
        /// <summary>
        /// Defines if the connection should be recreated and restarted
        /// after all channels have been closed.
        /// </summary>
        public bool AutoReconnect { get; set; }

        /// <summary>
        /// This property gets the number of milli seconds the connection
        /// should wait for a stream operation to complete,
        /// before throwing an exception.
        /// </summary>
        public int ReceptionTimeout { get; set; }

        /// <summary>
        /// This property gets the number of milli seconds the connection
        /// should wait for a stream operation to complete,
        /// before throwing an exception.
        /// </summary>
        public int TransmissionTimeout { get; set; }

        /// <summary>
        /// This property gets the protocol to handle errors,
        /// which occur while creating a stream.
        /// </summary>
        public ErrorHandlingProtocol StreamCreationErrorProtocol { get; private set; }

        /// <summary>
        /// This property gets the protocol to handle timeouts of the underlying streams.
        /// </summary>
        public ErrorHandlingProtocol TimeoutProtocol { get; private set; }

        /// <summary>
        /// This property gets the protocol to handle interruptions of the underlying streams.
        /// </summary>
        public ErrorHandlingProtocol InterruptionProtocol { get; private set; }

        public ConnectionSettings(int receptionTimeout, int transmissionTimeout,
                ErrorHandlingProtocol streamCreationErrorProtocol, 
                ErrorHandlingProtocol timeoutProtocol, 
                ErrorHandlingProtocol interruptionProtocol)
        {
            // All arguments are checked before any property is set, so a failing argument throws
            // before any value is stored.
            if (receptionTimeout < 1)
            {
                throw new ArgumentOutOfRangeException("receptionTimeout", "The reception timeout must be at least 1 ms.");
            }
            if (transmissionTimeout < 1)
            {
                throw new ArgumentOutOfRangeException("transmissionTimeout", "The transmission timeout must be at least 1 ms.");
            }
            // Each protocol is required, so code reading these properties from a constructed
            // instance never sees null.
            if (streamCreationErrorProtocol == null)
            {
                throw new ArgumentNullException("streamCreationErrorProtocol");
            }
            if (timeoutProtocol == null)
            {
                throw new ArgumentNullException("timeoutProtocol");
            }
            if (interruptionProtocol == null)
            {
                throw new ArgumentNullException("interruptionProtocol");
            }
            // The timeouts keep public setters, so later assignments bypass the range checks
            // above.
            ReceptionTimeout = receptionTimeout;
            TransmissionTimeout = transmissionTimeout;
            StreamCreationErrorProtocol = streamCreationErrorProtocol;
            TimeoutProtocol = timeoutProtocol;
            InterruptionProtocol = interruptionProtocol;
        }

        /// <summary>
        /// Both timeouts default to 5000 ms. Stream creation errors and interruptions share the
        /// default connection protocol, while timeouts get the default timeout protocol.
        /// AutoReconnect stays false.
        /// </summary>
        public ConnectionSettings()
            : this(5000, 5000,
                    ErrorHandlingProtocol.DefaultConnectionProtocol,
                    ErrorHandlingProtocol.DefaultTimeoutProtocol,
                    ErrorHandlingProtocol.DefaultConnectionProtocol)
        {
        }
    }
}
