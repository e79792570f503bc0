/*
 * Immutable token value that is serialized and copied across remoting boundaries rather than
 * proxied, and whose readonly fields are set only in the constructor. A default RemoteToken has
 * State Valid because Valid is the enum's zero value, a null StreamName and a StreamIndex of 0.
 */
using System;


namespace SoltaNor.Remoting
{
    /// <summary>
    /// Eine Implementierung des <see cref="SoltaNor.Core.IToken"/> Interfaces,
    /// welche über Schnittstellengrenzen hinweg übergeben werden kann.
    /// </summary>
    [Serializable]
    public struct RemoteToken
    {
        private readonly RemoteTokenState state;
        private readonly string streamName;
        private readonly long streamIndex;

        /// <summary>
        /// Stores the arguments as given, without checking the name or the index.
        /// </summary>
        public RemoteToken(RemoteTokenState state, string streamName, long streamIndex)
        {
            this.state = state;
            this.streamName = streamName;
            this.streamIndex = streamIndex;
        }

        public RemoteTokenState State
        {
            get
            {
                return state;
            }
        }

        public string StreamName
        {
            get
            {
                return streamName;
            }
        }

        public long StreamIndex
        {
            get
            {
                return streamIndex;
            }
        }
    }
}
