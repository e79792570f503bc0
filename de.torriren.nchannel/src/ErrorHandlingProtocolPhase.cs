using System;

namespace de.torriren.nchannel
{
    /// <summary>
    /// Both properties have private setters, so values are fixed once the constructor has validated
    /// them.
    /// </summary>
    public class ErrorHandlingProtocolPhase
    {
        int maxRetries;
        public int MaxRetries
        {
            get { return maxRetries; }
            private set { maxRetries = value; }
        }

        int waitInterval;
        public int WaitInterval
        {
            get { return waitInterval; }
            private set { waitInterval = value; }
        }

        /// <summary>
        /// Creates a new <strong>ErrorHandlingProtocolPhase</strong> instance.
        /// </summary>
        /// <param name="maxRetries">The maximum count of retries within this phase. Must be greated or equal zero.</param>
        /// <param name="waitInterval">The number of milliseconds the error handler have to wait between two tries. Must be greater or equal zero.</param>
        public ErrorHandlingProtocolPhase(int maxRetries, int waitInterval)
        {
            // Zero is accepted for both values and only negatives are rejected. Both checks run
            // before any property is assigned.
            if (maxRetries < 0)
            {
                throw new ArgumentOutOfRangeException("maxRetries", "The number of retries in this phase must be greater or equal zero.");
            }
            if (waitInterval < 0)
            {
                throw new ArgumentOutOfRangeException("waitInterval", "The wait interval for a phase must be greater or equal 0 ms.");
            }
            MaxRetries = maxRetries;
            WaitInterval = waitInterval;
        }
    }
}
