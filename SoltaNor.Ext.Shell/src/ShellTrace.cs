using SoltaNor.Core;
using System;
using System.Diagnostics;

namespace SoltaNor.Ext.Shell
{
    /// <summary>
    /// Provides a set of helper methods to simplify tracing.
    /// </summary>
    public static class ShellTrace
    {
        /// <summary>
        /// One shared source named "Shell" for every shell service trace call; listeners are
        /// configured against that name.
        /// </summary>
        private static readonly TraceSource traceSource;

        static ShellTrace()
        {
            // The static constructor runs once, before the first use of any member, so every trace
            // call goes through the same attached source.
            traceSource = new TraceSource("Shell");
            // Routes shell trace events into the application's message bus in addition to any
            // configured listeners.
            MessageBus.DefaultInstance.AtachToTraceSource(traceSource);
        }

        /// <summary>
        /// Gets the <see cref="TraceSource"/>, that is used for shell service tracing.
        /// </summary>
        public static TraceSource TraceSource
        {
            get { return traceSource; }
        }

        /// <summary>
        /// Traces an error event of the shell service trace source.
        /// </summary>
        /// <param name="id">The event ID.</param>
        /// <param name="text">The trace text.</param>
        public static void Error(int id, string text)
        {
            traceSource.TraceEvent(TraceEventType.Error, id, text);
        }

        /// <summary>
        /// Traces an error event of the shell service trace source.
        /// </summary>
        /// <param name="id">The event ID.</param>
        /// <param name="format">The trace format text.</param>
        /// <param name="args">An array of format arguments.</param>
        public static void Error(int id, string format, params object[] args)
        {
            traceSource.TraceEvent(TraceEventType.Error, id, format, args);
        }

        /// <summary>
        /// Traces an error event of the shell service trace source.
        /// </summary>
        /// <param name="id">The event ID.</param>
        /// <param name="text">The trace text.</param>
        /// <param name="e">The exception.</param>
        public static void Error(int id, string text, Exception e)
        {
            // The exception text, including its stack trace, follows the message on a new line in
            // one event.
            traceSource.TraceEvent(TraceEventType.Error, id, string.Format("{0}\n{1}", text, e));
        }

        /// <summary>
        /// Traces a warning event of the shell service trace source.
        /// </summary>
        /// <param name="id">The event ID.</param>
        /// <param name="text">The trace text.</param>
        public static void Warning(int id, string text)
        {
            traceSource.TraceEvent(TraceEventType.Warning, id, text);
        }

        /// <summary>
        /// Traces a warning event of the shell service trace source.
        /// </summary>
        /// <param name="id">The event ID.</param>
        /// <param name="format">The trace format text.</param>
        /// <param name="args">An array of format arguments.</param>
        public static void Warning(int id, string format, params object[] args)
        {
            traceSource.TraceEvent(TraceEventType.Warning, id, format, args);
        }

        /// <summary>
        /// Traces a warning event of the shell service trace source.
        /// </summary>
        /// <param name="id">The event ID.</param>
        /// <param name="text">The trace text.</param>
        /// <param name="e">The exception.</param>
        public static void Warning(int id, string text, Exception e)
        {
            // Same layout as the exception overload of Error: message, a newline, then the
            // exception text.
            traceSource.TraceEvent(TraceEventType.Warning, id, string.Format("{0}\n{1}", text, e));
        }

        /// <summary>
        /// Traces an info event of the shell service trace source.
        /// </summary>
        /// <param name="id">The event ID.</param>
        /// <param name="text">The trace text.</param>
        public static void Info(int id, string text)
        {
            traceSource.TraceEvent(TraceEventType.Information, id, text);
        }

        /// <summary>
        /// Traces an info event of the shell service trace source.
        /// </summary>
        /// <param name="id">The event ID.</param>
        /// <param name="format">The trace format text.</param>
        /// <param name="args">An array of format arguments.</param>
        public static void Info(int id, string format, params object[] args)
        {
            traceSource.TraceEvent(TraceEventType.Information, id, format, args);
        }

        /// <summary>
        /// Traces a verbose event of the shell service trace source.
        /// </summary>
        /// <param name="id">The event ID.</param>
        /// <param name="text">The trace text.</param>
        public static void Verbose(int id, string text)
        {
            traceSource.TraceEvent(TraceEventType.Verbose, id, text);
        }

        /// <summary>
        /// Traces a verbose event of the shell service trace source.
        /// </summary>
        /// <param name="id">The event ID.</param>
        /// <param name="format">The trace format text.</param>
        /// <param name="args">An array of format arguments.</param>
        public static void Verbose(int id, string format, params object[] args)
        {
            traceSource.TraceEvent(TraceEventType.Verbose, id, format, args);
        }

        /// <summary>
        /// Traces a verbose event of the shell service trace source.
        /// </summary>
        /// <param name="text">The trace text.</param>
        public static void Verbose(string text)
        {
            // Overloads without an id always trace with event id 0.
            traceSource.TraceEvent(TraceEventType.Verbose, 0, text);
        }

        /// <summary>
        /// Traces a verbose event of the shell service trace source.
        /// </summary>
        /// <param name="format">The trace format text.</param>
        /// <param name="args">An array of format arguments.</param>
        public static void Verbose(string format, params object[] args)
        {
            // The format string and args are passed through unformatted; TraceSource applies the
            // formatting, and a format with mismatched placeholders fails there.
            traceSource.TraceEvent(TraceEventType.Verbose, 0, format, args);
        }
    }
}
