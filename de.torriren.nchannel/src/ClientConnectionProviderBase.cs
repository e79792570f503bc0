using System;

namespace de.torriren.nchannel
{
    public abstract class ClientConnectionProviderBase : ConnectionProviderBase
    {
        /// <summary>
        /// Returns a string that identified the connection.
        /// </summary>
        /// <returns>a string that identified the connection</returns>
        public abstract String GetConnectionName();

        /// <summary>
        /// Returns nothing, so the outcome reaches the caller only through the two handlers passed
        /// in.
        /// </summary>
        public abstract void RequestNewStreamFor(StreamCreationHandler creationHandler, StreamCreationErrorHandler creationErrorHandler);
    }
}
