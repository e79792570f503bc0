using System;

namespace de.torriren.nchannel
{
  /// <summary>
  /// This is base class for connection providers that can act as a server instance.
  /// </summary>
  public abstract class ServerConnectionProviderBase : ConnectionProviderBase
  {
    /// <summary>
    /// This function executes the wait polling until a stream is created.
    /// It is expected that this function does not return until <see cref="StopWaitingForStreams"/> is invoked.
    /// It is not expected that this function throws an <see cref="System.Exception"/>.
    /// </summary>
    /// <param name="creationHandler">is the handler function that is to be invoked when a stream was created.</param>
    /// <param name="failedHandler">is the handler function that is to be invoked when the wait for a new stream failed.</param>
    public abstract void StartWaitingForStreams(
        StreamCreationHandler creationHandler,
        WaitingForStreamFailedHandler failedHandler);

    /// <summary>
    /// This function stops waiting for streams.
    /// </summary>
    public abstract void StopWaitingForStreams();
  }
}
