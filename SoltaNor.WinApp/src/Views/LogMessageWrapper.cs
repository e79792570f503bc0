/*
 * Exposes a Message's fields as read-only properties shaped for a log list, adding a severity
 * icon, a zero-padded id, a first-line preview and a flattened data dump. The icon table is built
 * once in the static constructor and shared by every instance. Each wrapper holds only a reference
 * to its message and recomputes every formatted value on each read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using SoltaNor.Core;
using SoltaNor.WinApp.Properties;

namespace SoltaNor.WinApp.Views
{
    /// <summary>
    /// Wrapper to make Message compatible for log-view
    /// </summary>
    internal class LogMessageWrapper
    {
        private readonly Message msg;
        /// <summary>
        /// Holds one 16x16 bitmap per severity, loaded at type initialization; only Critical,
        /// Error, Warning, Information and Verbose have entries.
        /// </summary>
        private static readonly Dictionary<TraceEventType, Bitmap> symbols;

        /// <summary>
        /// Static constructor
        /// </summary>
        static LogMessageWrapper()
        {
            symbols = new Dictionary<TraceEventType, Bitmap>();
            symbols.Add(TraceEventType.Critical, new Icon(Resources.ico_Critical, 16, 16).ToBitmap());
            symbols.Add(TraceEventType.Error, new Icon(Resources.ico_Error, 16, 16).ToBitmap());
            symbols.Add(TraceEventType.Warning, new Icon(Resources.ico_Warning, 16, 16).ToBitmap());
            symbols.Add(TraceEventType.Information, new Icon(Resources.ico_Info, 16, 16).ToBitmap());
            symbols.Add(TraceEventType.Verbose, new Icon(Resources.ico_Verbose, 16, 16).ToBitmap());
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="msg"></param>
        public LogMessageWrapper(Message msg)
        {
            this.msg = msg;
        }

        /// <summary>
        /// Accesser for TypIcon
        /// </summary>
        public Bitmap TypIcon
        {
            get
            {
                Bitmap ico;
                // For any other type, such as Start or Stop, TryGetValue leaves ico null, so no
                // icon is returned.
                symbols.TryGetValue(msg.Typ, out ico);
                return ico;
            }
        }

        /// <summary>
        /// Accesser for Message
        /// </summary>
        public Message Message
        {
            get { return msg; }
        }

        /// <summary>
        /// Accesser for Typ
        /// </summary>
        public TraceEventType Typ
        {
            get { return msg.Typ; }
        }

        /// <summary>
        /// Accesser for Source
        /// </summary>
        public string Source
        {
            get { return msg.Source; }
        }

        /// <summary>
        /// Accesser for Time
        /// </summary>
        public DateTime Time
        {
            get { return msg.Time; }
        }

        /// <summary>
        /// Accesser for Id
        /// </summary>
        public string Id
        {
            // Ids are padded to four digits, so 7 becomes "0007"; a zero or negative id gives an
            // empty string, which leaves the column blank.
            get { return msg.Id > 0 ? msg.Id.ToString("0000") : ""; }
        }

        /// <summary>
        /// Accesser for Text
        /// </summary>
        public string Text
        {
            get { return msg.Text; }
        }

        /// <summary>
        /// Accesser for Location
        /// </summary>
        public string Location
        {
            get { return msg.Location; }
        }

        /// <summary>
        /// Accesser for FirstTextLine
        /// </summary>
        public string FirstTextLine
        {
            get
            {
                // Ordinal search for the platform newline: on Windows, "Disk full\r\nretry" yields
                // "Disk full [...]", while single-line text is returned unchanged.
                int pos = msg.Text.IndexOf(System.Environment.NewLine, StringComparison.Ordinal);
                if (pos >= 0)
                {
                    return msg.Text.Substring(0, pos) + " [...]";
                }
                return msg.Text;
            }
        }

        /// <summary>
        /// Accesser for Data
        /// </summary>
        public string DataText
        {
            get
            {
                // Null and empty data both give an empty string.
                if (msg.Data == null || msg.Data.Length == 0)
                    return "";

                var text = new System.Text.StringBuilder();

                for (int i = 0; i < msg.Data.Length; i++)
                {
                    // A "----" line separates consecutive entries, and every entry, including the
                    // last, ends with a newline.
                    if (i > 0)
                    {
                        text.AppendLine("----");
                    }
                    object dat = msg.Data[i];
                    text.AppendLine(dat.ToString());
                }
                return text.ToString();
            }
        }
    }
}
