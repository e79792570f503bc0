using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using SoltaNor.Properties;
namespace SoltaNor.Core
{
    /// <summary>
    /// Debugging trace helper methods for the Core Assembly.
    /// If you create an extension assembly, you should also add such a helper class.
    /// </summary>
    public static class CoreTrace
    {
        /// <summary>
        /// The source is named "Core"; listeners and the switch level come from the application
        /// configuration under that name. Without such configuration a TraceSource's switch is off,
        /// so nothing is written.
        /// </summary>
        private static readonly TraceSource traceSource = new TraceSource("Core");
        /// <summary>
        /// Gives direct access do the TraceSource
        /// </summary>
        public static TraceSource TraceSource
        {
            // This is the one shared instance behind every method here, so adding listeners or
            // changing its switch affects all Core messages.
            get { return traceSource; }
        }
        #region Error messages
        /// <summary>
        /// Trace a error message of without additional data.
        /// </summary>
        /// <param name="id">The id which uniquely identifies the message</param>
        /// <param name="text">The message text</param>
        public static void Error(int id, string text)
        {
            traceSource.TraceEvent(TraceEventType.Error, id, text);
        }
        /// <summary>
        /// Trace a error message with additional data. For every data object its
        /// string representation is attached in an additional line beneath the message text.
        /// This is done with the help of <code>ToString()</code>, so don't assume anything
        /// about the format of the presented data. <code>null</code> references in the data
        /// are handled ok.
        /// <para>Use the alternative <code>Error(int, string)</code> method if you
        /// don't need additional data.</para>
        /// </summary>
        /// <param name="id">The id which uniquely identifies the message</param>
        /// <param name="text">The message text</param>
        /// <param name="data">Any additional data; all will be shown</param>
        public static void Error(int id, string text, params object[] data)
        {
            // Extra data is appended by FormatData and never goes through string.Format, so braces
            // in text or data need no escaping.
            traceSource.TraceEvent(TraceEventType.Error, id, FormatData(text, data));
        }
        /// <summary>
        /// Same as <code>Error(text, data)</code>, but <code>format</code> is first applied with <code>args</code>.
        /// If you need to access the formatted message later, consider using <code>string.Format</code>
        /// to create the message and using the simple <code>Error(text, data)</code>.
        /// </summary>
        /// <param name="id">The id which uniquely identifies the message</param>
        /// <param name="format">A format string compliant with <code>string.Format</code></param>
        /// <param name="args">An arbitrarry number of arguments to apply to format</param>
        public static void ErrorF(int id, string format, params object[] args)
        {
            // A bad format string does not throw out of here. Format traces error 135 and logs the
            // raw format string in its place.
            traceSource.TraceEvent(TraceEventType.Error, id, Format(format, args));
        }
        /// <summary>
        /// Trace a error message with the mandantory exception data.
        /// </summary>
        /// <param name="id">The id which uniquely identifies the message</param>
        /// <param name="text">The message text</param>
        /// <param name="e">The exception instance where the trace is called</param>
        public static void Error(int id, string text, Exception e)
        {
            // Exception.ToString() carries type, message and stack trace, and it starts on the
            // line below text. A null e formats as an empty string.
            traceSource.TraceEvent(TraceEventType.Error, id, string.Format("{0}{1}{2}", text, Environment.NewLine, e));
        }
        #endregion
        #region Warning messages
        /// <summary>
        /// Trace a warning message of without additional data.
        /// </summary>
        /// <param name="id">The id which uniquely identifies the message</param>
        /// <param name="text">The message text</param>
        public static void Warning(int id, string text)
        {
            traceSource.TraceEvent(TraceEventType.Warning, id, text);
        }
        /// <summary>
        /// Trace a warning message with additional data. For every data object its
        /// string representation is attached in an additional line beneath the message text.
        /// This is done with the help of <code>ToString()</code>, so don't assume anything
        /// about the format of the presented data. <code>null</code> references in the data
        /// are handled ok.
        /// <para>Use the alternative <code>Warning(int, string)</code> method if you
        /// don't need additional data.</para>
        /// </summary>
        /// <param name="id">The id which uniquely identifies the message</param>
        /// <param name="text">The message text</param>
        /// <param name="data">Any additional data; all will be shown</param>
        public static void Warning(int id, string text, params object[] data)
        {
            traceSource.TraceEvent(TraceEventType.Warning, id, FormatData(text, data));
        }
        /// <summary>
        /// Same as <code>Warning(text, data)</code>, but <code>format</code> is first applied with <code>args</code>.
        /// If you need to access the formatted message later, consider using <code>string.Format</code>
        /// to create the message and using the simple <code>Warning(text, data)</code>.
        /// </summary>
        /// <param name="id">The id which uniquely identifies the message</param>
        /// <param name="format">A format string compliant with <code>string.Format</code></param>
        /// <param name="args">An arbitrarry number of arguments to apply to format</param>
        public static void WarningF(int id, string format, params object[] args)
        {
            traceSource.TraceEvent(TraceEventType.Warning, id, Format(format, args));
        }
        /// <summary>
        /// Trace a warning message with the mandantory exception data.
        /// </summary>
        /// <param name="id">The id which uniquely identifies the message</param>
        /// <param name="text">The message text</param>
        /// <param name="e">The exception instance where the trace is called</param>
        public static void Warning(int id, string text, Exception e)
        {
            traceSource.TraceEvent(TraceEventType.Warning, id, string.Format("{0}{1}{2}", text, Environment.NewLine, e));
        }
        #endregion
        #region Info messages
        /// <summary>
        /// Trace an info message without additional data.
        /// </summary>
        /// <param name="id">The id which uniquely identifies the message</param>
        /// <param name="text">The message text</param>
        public static void Info(int id, string text)
        {
            traceSource.TraceEvent(TraceEventType.Information, id, text);
        }
        /// <summary>
        /// Trace an info message with additional data. For every data object its
        /// string representation is attached in an additional line beneath the message text.
        /// This is done with the help of <code>ToString()</code>, so don't assume anything
        /// about the format of the presented data. <code>null</code> references in the data
        /// are handled ok.
        /// <para>Use the alternative <code>Info(int, string)</code> method if you
        /// don't need additional data.</para>
        /// </summary>
        /// <param name="id">The id which uniquely identifies the message</param>
        /// <param name="text">The message text</param>
        /// <param name="data">Any additional data; all will be shown</param>
        public static void Info(int id, string text, params object[] data)
        {
            traceSource.TraceEvent(TraceEventType.Information, id, FormatData(text, data));
        }
        /// <summary>
        /// Same as <code>Info(text, data)</code>, but <code>format</code> is first applied with <code>args</code>.
        /// If you need to access the formatted message later, consider using <code>string.Format</code>
        /// to create the message and using the simple <code>Info(text, data)</code>.
        /// </summary>
        /// <param name="id">The id which uniquely identifies the message</param>
        /// <param name="format">A format string compliant with <code>string.Format</code></param>
        /// <param name="args">An arbitrarry number of arguments to apply to format</param>
        public static void InfoF(int id, string format, params object[] args)
        {
            traceSource.TraceEvent(TraceEventType.Information, id, Format(format, args));
        }
        #endregion
        #region Verbose messages
        /// <summary>
        /// Trace a verbose message without explicit id.
        /// </summary>
        /// <param name="text">The message text</param>
        public static void Verbose(string text)
        {
            // All id-less verbose overloads use id 0, so listeners that filter by id cannot tell
            // them apart.
            traceSource.TraceEvent(TraceEventType.Verbose, 0, text);
        }
        /// <summary>
        /// Trace a verbose message without explicit id, and with additional data. For every data object its
        /// string representation is attached in an additional line beneath the message text.
        /// This is done with the help of <code>ToString()</code>, so don't assume anything
        /// about the format of the presented data. <code>null</code> references in the data
        /// are handled ok.
        /// <para>Use the alternative <code>Verbose(string)</code> method if you
        /// don't need additional data.</para>
        /// </summary>
        /// <param name="text">The message text</param>
        /// <param name="data">Any additional data; all will be shown</param>
        public static void Verbose(string text, params object[] data)
        {
            traceSource.TraceEvent(TraceEventType.Verbose, 0, FormatData(text, data));
        }
        /// <summary>
        /// Same as <code>Verbose(text, data)</code>, but <code>format</code> is first applied with <code>args</code>.
        /// If you need to access the formatted message later, consider using <code>string.Format</code>
        /// to create the message and using the simple <code>Verbose(text, data)</code>.
        /// </summary>
        /// <param name="format">A format string compliant with <code>string.Format</code></param>
        /// <param name="args">An arbitrarry number of arguments to apply to format</param>
        public static void VerboseF(string format, params object[] args)
        {
            traceSource.TraceEvent(TraceEventType.Verbose, 0, Format(format, args));
        }

        /// <summary>
        /// Trace a verbose message with explicit id.
        /// </summary>
        /// <param name="id">The id which uniquely identifies the message</param>
        /// <param name="text">The message text</param>
        public static void Verbose(int id, string text)
        {
            traceSource.TraceEvent(TraceEventType.Verbose, id, text);
        }
        /// <summary>
        /// Trace a verbose message with explicit id, and with additional data. For every data object its
        /// string representation is attached in an additional line beneath the message text.
        /// This is done with the help of <code>ToString()</code>, so don't assume anything
        /// about the format of the presented data. <code>null</code> references in the data
        /// are handled ok.
        /// <para>Use the alternative <code>Verbose(int, string)</code> method if you
        /// don't need additional data.</para>
        /// </summary>
        /// <param name="id">The id which uniquely identifies the message</param>
        /// <param name="text">The message text</param>
        /// <param name="data">Any additional data; all will be shown</param>
        public static void Verbose(int id, string text, params object[] data)
        {
            traceSource.TraceEvent(TraceEventType.Verbose, id, FormatData(text, data));
        }
        /// <summary>
        /// Same as <code>Verbose(text, data)</code>, but <code>format</code> is first applied with <code>args</code>,
        /// and has an additional explicit id parameter.
        /// If you need to access the formatted message later, consider using <code>string.Format</code>
        /// to create the message and using the simple <code>Verbose(text, data)</code>.
        /// </summary>
        /// <param name="id">The id which uniquely identifies the message</param>
        /// <param name="format">A format string compliant with <code>string.Format</code></param>
        /// <param name="args">An arbitrarry number of arguments to apply to format</param>
        public static void VerboseF(int id, string format, params object[] args)
        {
            traceSource.TraceEvent(TraceEventType.Verbose, id, Format(format, args));
        }
        #endregion

        /// <summary>Returns the formatted text. On format failure returns the unformatted format string and traces the error</summary>
        private static string Format(string format, object[] args)
        {
            try
            {
                // string.Format throws FormatException for malformed braces or for an index past
                // args, e.g. "{2}" with two arguments.
                return string.Format(format, args);
            }
            catch (Exception e)
            {
                object[] errorArgs = new object[args.Length + 1];
                errorArgs[0] = format;
                Array.Copy(args, 0, errorArgs, 1, args.Length);
                // This uses the exception overload, which does not go through Format, so a failing
                // message cannot recurse into itself.
                Error(135, Resources.CoreTrace_FormatExceptionWhileFormattingTraceMessage, e);
                // Returning the unformatted string keeps the original message in the trace next to
                // error 135.
                return format;
            }
        }

        /// <summary>
        /// Returns the given text with additional data strings attached in the next lines.
        /// First an empty line is inserted, then each additional data object in
        /// a new line. This is the default display format for detail trace events.
        /// </summary>
        /// <param name="text">The original unformatted text</param>
        /// <param name="data">The additional data</param>
        /// <returns>Formatted message string containing data objects in seperate lines</returns>
        private static string FormatData(string text, ICollection<object> data)
        {
            // Example: text "Load failed" with data {42, null} gives "Load failed", an empty line,
            // "42", an empty line and "null", each ending with a newline. So every data item is
            // preceded by an empty line, and the result ends with a newline.
            string detail = "";
            // With no data the text is returned unchanged, with no trailing newline.
            if (data.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine();
                foreach (object d in data)
                {
                    sb.AppendLine();
                    // Null items print as the literal word null instead of failing.
                    sb.AppendLine(d != null ? d.ToString() : "null");
                }
                detail = sb.ToString();
            }
            return (text + detail);
        }

    }
}
