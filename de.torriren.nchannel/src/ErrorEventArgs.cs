using System;

namespace de.torriren.nchannel
{
  /// <summary>
  /// This event argument class holds an error thrown by a function.
  /// </summary>
  public class ErrorEventArgs : EventArgs
  {
    /// <summary>
    /// Gets the error that was thrown.
    /// </summary>
    public Exception Exception { get; private set; }

    /// <summary>
    /// Creates a new error hold with a given exception.
    /// </summary>
    /// <param name="exception">is the exception to hold.</param>
    public ErrorEventArgs(Exception exception)
    {
      // Stored as given; a null exception is not rejected.
      Exception = exception;
    }
  }
}
