using System;


namespace SoltaNor.Ext.Visual
{
    /// <summary>
    /// Represents an error occurring during node creation.
    /// </summary>
    public class NodeCreationException : System.Exception
    {
        /// <summary>
        /// Creates a new instance of the <see cref="NodeCreationException"/> with the specified exception details
        /// and inner exception.
        /// </summary>
        /// <param name="message">A string containing the exception details.</param>
        /// <param name="innerException">An <see cref="Exception"/> representing the inner exception.</param>
        public NodeCreationException(string message, Exception innerException)
            : base(message, innerException) { }

        /// <summary>
        /// Creates a new instance of the <see cref="NodeCreationException"/> with the specified exception details.
        /// </summary>
        /// <param name="message">A string containing the exception details.</param>
        public NodeCreationException(string message)
            : base(message) { }
    }
}
