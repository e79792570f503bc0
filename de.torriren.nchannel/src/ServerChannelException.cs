using System;
using System.Runtime.Serialization;

namespace de.torriren.nchannel
{
    /// <summary>
    /// A <see cref="ServerChannelException"/> is thrown to indicate a problem
    ///  with the communication with a <see cref="ServerChannel"/>.
    /// </summary>
    [Serializable()]
    public class ServerChannelException : ApplicationException
    {
        /// <summary>
        /// The only public constructor, so callers must always pass a cause.
        /// </summary>
        public ServerChannelException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Deserialization constructor; without it, the exception cannot be rebuilt in another
        /// process.
        /// </summary>
        protected ServerChannelException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
