using System;
namespace de.torriren.nchannel
{
    /// <summary>
    /// This is the common event argument class for connection events.
    /// </summary>
    public class ConnectionEventArgs : EventArgs
    {
        /// <summary>
        /// This property provides the concerned <see cref="IConnection"/> object.
        /// </summary>
        public IConnection Connection { get; private set; }

        /// <summary>
        /// Stores the given connection as it is, with no null check; callers outside this class can
        /// only read it afterwards.
        /// </summary>
        public ConnectionEventArgs(IConnection connection)
        {
            Connection = connection;
        }

    }
}
