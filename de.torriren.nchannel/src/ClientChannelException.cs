/*
 * A serializable ApplicationException that carries a message and an inner exception describing a
 * client channel failure.
 */
using System;
using System.Runtime.Serialization;

namespace de.torriren.nchannel
{
    
    
    
    
    [Serializable]
    public class ClientChannelException : ApplicationException
    {
        
        
        
        
        
        
        
        
        
        
        public ClientChannelException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        
        
        
        
        
        
        
        
        
        
        /// <summary>
        /// Deserialization constructor used by the runtime to rebuild the exception from
        /// SerializationInfo.
        /// </summary>
        protected ClientChannelException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
