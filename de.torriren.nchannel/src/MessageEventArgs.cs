using System;

namespace de.torriren.nchannel
{
    /// <summary>
    ///   Represents the details of a message receival.
    /// </summary>
    public class MessageEventArgs : EventArgs
    {
        /// <summary>
        ///   Gets the received message.
        /// </summary>
        public object Message { get; private set; }

        /// <summary>
        ///   Gets the connection above which the message has been received.
        /// </summary>
        public IConnection Connection { get; private set; }

        /// <summary>
        ///   Creates a new instance for a received message and the referencing connection.
        /// </summary>
        /// <param name="message">the received message</param>
        /// <param name="connection">the connection, above which the message has been received</param>
        public MessageEventArgs(object message, IConnection connection)
        {
            // Both values are stored as given; neither is checked for null.
            Message = message;
            Connection = connection;
        }
    }
}
