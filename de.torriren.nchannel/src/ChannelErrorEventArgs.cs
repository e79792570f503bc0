using System;

namespace de.torriren.nchannel
{
  /// <summary>
  /// Carries a channel error: a message telling what failed and the exception that caused it.
  /// </summary>
  public class ChannelErrorEventArgs : ErrorEventArgs
  {
    /// <summary>
    /// Gets the message describing the error.
    /// </summary>
    public string Message { get; private set; }

    public ChannelErrorEventArgs(string message, Exception exception)
      : base(exception)
    {
      Message = message;
    }
  }
}
