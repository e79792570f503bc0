/*
 * Exception passed with transmission results to report a failed send, wrapping a message and its
 * underlying cause.
 */
using System;

namespace de.torriren.nchannel
{
    [Serializable]
    public class TransmissionException : ApplicationException
    {
        public TransmissionException(string message, Exception innerException)
            : base(message, innerException) { }

        /// <summary>
        /// Rebuilds the exception when it is deserialized.
        /// </summary>
        protected TransmissionException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
