/*
 * Central tracing helper that writes to one lazily created TraceSource. Every helper maps its
 * level to a TraceEventType and casts the TraceEventIds value to the event id. After each event it
 * flushes while AutoFlush is true, which the static constructor sets by default. The TRACE define
 * keeps TraceSource.TraceEvent calls, which are conditional on TRACE, compiled in this file. The
 * two Verbose overloads are additionally conditional on VERBOSE.
 */
#define TRACE
using System.Diagnostics;

namespace de.torriren.nchannel
{
    public static class NCTrace
    {
        private const string SOURCE_NAME = "NChannel";
        /// <summary>
        /// Stays null until Source is first read.
        /// </summary>
        private static TraceSource source;

        private static bool _AutoFlush;
        public static bool AutoFlush { get { return _AutoFlush; } set { _AutoFlush = value; } }

        static NCTrace()
        {
            AutoFlush = true;
        }

        public static TraceSource Source
        {
            get
            {
                return source
                    ?? (source = new TraceSource(SOURCE_NAME, SourceLevels.All));
            }
        }

        /// <summary>
        /// At call sites compiled without VERBOSE, the whole call is dropped, including evaluation
        /// of its arguments.
        /// </summary>
        [Conditional("VERBOSE")]
		internal static void Verbose(TraceEventIds id, string message)
        {
            Source.TraceEvent(TraceEventType.Verbose, (int)id, message);
            // Flushing after every event keeps output current at the cost of one flush per trace.
            if (AutoFlush) Source.Flush();
        }

        [Conditional("VERBOSE")]
		internal static void Verbose(TraceEventIds id, string format, params object[] args)
        {
            Source.TraceEvent(TraceEventType.Verbose, (int)id, format, args);
            if (AutoFlush) Source.Flush();
        }

        /// <summary>
        /// The remaining helpers have no Conditional attribute, so Information, Warning, Error and
        /// Critical events are emitted whether or not VERBOSE is defined.
        /// </summary>
        internal static void Info(TraceEventIds id, string message)
        {
            Source.TraceEvent(TraceEventType.Information, (int)id, message);
            if (AutoFlush) Source.Flush();
        }

        internal static void Info(TraceEventIds id, string format, params object[] args)
        {
            Source.TraceEvent(TraceEventType.Information, (int)id, format, args);
            if (AutoFlush) Source.Flush();
        }

        internal static void Warning(TraceEventIds id, string message)
        {
            Source.TraceEvent(TraceEventType.Warning, (int)id, message);
            if (AutoFlush) Source.Flush();
        }

        internal static void Warning(TraceEventIds id, string format, params object[] args)
        {
            Source.TraceEvent(TraceEventType.Warning, (int)id, format, args);
            if (AutoFlush) Source.Flush();
        }

        internal static void Error(TraceEventIds id, string message)
        {
            Source.TraceEvent(TraceEventType.Error, (int)id, message);
            if (AutoFlush) Source.Flush();
        }

        internal static void Error(TraceEventIds id, string format, params object[] args)
        {
            Source.TraceEvent(TraceEventType.Error, (int)id, format, args);
            if (AutoFlush) Source.Flush();
        }

        internal static void Critical(TraceEventIds id, string message)
        {
            Source.TraceEvent(TraceEventType.Critical, (int)id, message);
            if (AutoFlush) Source.Flush();
        }

        internal static void Critical(TraceEventIds id, string format, params object[] args)
        {
            Source.TraceEvent(TraceEventType.Critical, (int)id, format, args);
            if (AutoFlush) Source.Flush();
        }
    }
}
