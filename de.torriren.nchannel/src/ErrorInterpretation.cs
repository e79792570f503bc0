using System;

namespace de.torriren.nchannel
{
    /// <summary>
    /// Snapshot of a stream error; properties are set only in the constructor, so instances stay
    /// unchanged after creation.
    /// </summary>
    public class ErrorInterpretation
    {
        public StreamErrorType Type { get; private set; }
        public string Message { get; private set; }
        /// <summary>
        /// May be null when the error had no originating exception.
        /// </summary>
        public Exception Exception { get; private set; }
        
        /// <summary>
        /// Classe zur Vorinterpretierung eines Fehlerobjektes
        /// </summary>
        /// <param name="type">Typ des ursprünglichen Fehlers</param>
        /// <param name="message">Fehlermeldung</param>
        /// <param name="exception">Ursprünglicher Fehler</param>
        public ErrorInterpretation( StreamErrorType type, string message, Exception exception )
        {
            Type = type;
            Message = message;
            Exception = exception;
        }
    }
}
