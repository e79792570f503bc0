using System.IO;

namespace de.torriren.nchannel
{
  /// <summary>
  /// A base class for <see cref="ClientConnectionProviderBase"/> and <see cref="ServerConnectionProviderBase"/>.
  /// It provides an error interpreter and a stream disposal function for both directions of a connection provider.
  /// It is not expected that anyone implements this class directly.
  /// </summary>
  public abstract class ConnectionProviderBase
  {
    /// <summary>
    /// Interprets errors of this connection provider.
    /// </summary>
    public abstract IErrorInterpreter ErrorInterpreter { get; }

    /// <summary>
    /// Closes and disposes a stream with a given providerInfo context.
    /// </summary>
    /// <param name="stream">the stream to close and dispose.</param>
    /// <param name="providerInfo">the providerInfo of the stream.</param>
    public abstract void DisposeStream(Stream stream, object providerInfo);
  }
}
