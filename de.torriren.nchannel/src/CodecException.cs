/*
 * Exception that carries a message and wraps an inner exception; marked serializable.
 */
using System;

namespace de.torriren.nchannel {
  [Serializable()]
  public class CodecException : Exception {

    public CodecException(string message, Exception inner) : base(message, inner) { }
  }
}
