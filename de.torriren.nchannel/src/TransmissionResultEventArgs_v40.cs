using System;

namespace de.torriren.nchannel
{
    /// <summary>
    ///   Stores the information, contained in a transmission result callback.
    /// </summary>
    public class TransmissionResultEventArgs : EventArgs
    {
        /// <summary>
        ///   Gets the connection, that has finished or aborted a transmission.
        /// </summary>
        public IConnection Connection { get; private set; }

        /// <summary>
        ///   Gets the object, that identifies the transmission under the returned connection.
        /// </summary>
        public object TransmissionHandle { get; private set; }

        /// <summary>
        ///   Gets a value indicating, whether the transmission has finished successfully or aborted.
        /// </summary>
        public bool Successful
        {
            // Success is derived only from the absence of an exception, so passing null for the
            // exception always reports success.
            get { return Exception == null; }
        }

        /// <summary>
        ///   Gets an exception that has caused the abortion.
        /// </summary>
        public TransmissionException Exception { get; private set; }

        /// <summary>
        ///   Creates a new instance of <see cref="TransmissionResultEventArgs"/>
        /// </summary>
        /// <param name="connection">the connection under which the transmission has taken place or has aborted</param>
        /// <param name="transmissionHandle">the handle, which identifies the transmission under the connection</param>
        /// <param name="exception">an exception describing the reason of an abortion</param>
        public TransmissionResultEventArgs(IConnection connection, object transmissionHandle, TransmissionException exception = null)
        {
            Connection = connection;
            TransmissionHandle = transmissionHandle;
            Exception = exception;
        }
    }

    /// <summary>
    ///   Represents the current fill state of an error handling protocol.
    /// </summary>
    public class ErrorHandlingProtocolState
    {
        /// <summary>
        ///   Gets the error handling protocol, whose fill state is represented by an object of this type.
        /// </summary>
        public ErrorHandlingProtocol Protocol { get; private set; }

        /// <summary>
        ///   Gets the current phase number of this fill state.
        /// </summary>
        public int PhaseNumber { get; private set; }

        /// <summary>
        ///   Gets the current retry fill for the phase referenced by <see cref="PhaseNumber"/>.
        /// </summary>
        public int TryCount { get; private set; }

        /// <summary>
        ///   Creates a new instance of fill state for an error handling protocol.
        /// </summary>
        /// <param name="protocol">the error handling protocol to bei represented</param>
        public ErrorHandlingProtocolState(ErrorHandlingProtocol protocol)
        {
            Protocol = protocol;
        }

        public ErrorHandlingProtocolPhase Phase
        {
            get
            {
                // Null once the phase number has run past the last phase, which is how the
                // protocol signals exhaustion to every other member.
                return Protocol.Count > PhaseNumber ? Protocol[PhaseNumber] : null;
            }
        }

        public void NotifyError()
        {
            if (Phase == null) return;
            // A phase with zero retries is never advanced past, so the state stays in that phase
            // for all further errors.
            if (Phase.MaxRetries == 0) return;
            int newTryCount = TryCount + 1;
            // After MaxRetries errors in a phase the next error moves to the next phase with the
            // try count reset, e.g. MaxRetries 3 gives try counts 1, 2, 3, then phase + 1 with 0.
            if (newTryCount > Phase.MaxRetries)
            {
                newTryCount = 0;
                PhaseNumber += 1;
            }
            TryCount = newTryCount;
            // Raised on every counted error, including the one that moves the state past the last
            // phase.
            if (ValueChanged != null) ValueChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Also raises ValueChanged when the state was already clean.
        /// </summary>
        public void Reset()
        {
            PhaseNumber = 0;
            TryCount = 0;
            if (ValueChanged != null) ValueChanged(this, EventArgs.Empty);
        }

        public bool IsRetryAllowed
        {
            get { return Phase != null; }
        }

        public int CurrentMaxRetries
        {
            get
            {
                var p = Phase;
                return p != null ? p.MaxRetries : 0;
            }
        }

        public int CurrentWaitInterval
        {
            get
            {
                var p = Phase;
                return p != null ? p.WaitInterval : 0;
            }
        }

        public bool IsClean { get { return PhaseNumber == 0 && TryCount == 0; } }

        /// <summary>
        /// True exactly when Phase is null, so IsRetryAllowed is its negation.
        /// </summary>
        public bool IsExceeded { get { return PhaseNumber >= Protocol.Count; } }

        public float Value
        {
            get
            {
                if (IsClean) return 0;
                if (IsExceeded) return 1;
                // Each phase takes an equal share of 0 to 1; with 4 phases, phase 2 at try 1 of 2
                // gives 0.25 * 2 + 0.25 / 2 * 1 = 0.625.
                var pf = 1f / Protocol.Count; // phase part
                var pp = pf * PhaseNumber; // value of finished phases
                // Guards the division for phases with zero retries.
                var rf = Phase.MaxRetries > 0 ? pf / Phase.MaxRetries * TryCount : 0; // try part for the current phase
                return pp + rf; // result
            }
        }

        internal event EventHandler ValueChanged;
    }
}
