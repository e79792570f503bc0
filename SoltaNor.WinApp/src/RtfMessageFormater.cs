/*
 * Builds an RTF document of log messages step by step. The constructor writes a header with a
 * single Courier New font and a color table, then a closing brace. Each AppendMessage call inserts
 * a formatted entry ahead of that brace, so the document is complete after every call. A message
 * whose TraceEventType is suppressed is dropped; otherwise it gets a timestamp, a color by type,
 * bold text, its location and each data item, all escaped and indented under the timestamp.
 */
using System;
using SoltaNor.Core;
using System.Diagnostics;
using System.Text;

namespace SoltaNor.WinApp
{
    class RtfMessageFormater
    {
        public const string RTF_HEAD = @"{\rtf1\ansi\ansicpg1252\deff0";
        public const string RTF_FONTTBL = "{\\fonttbl\r\n{\\f0\\fmodern\\fprq1\\fcharset0 Courier New;}}\r\n";
        /// <summary>
        /// The leading semicolon makes entry 0 the default color, so the seven listed colors are
        /// indices 1 to 7, matching \cf1 to \cf7 below.
        /// </summary>
        public const string RTF_COLORTBL = "{\\colortbl;\r\n\\red0\\green0\\blue0;\r\n\\red80\\green80\\blue80;\r\n\\red128\\green0\\blue0;\r\n\\red64\\green128\\blue192;\r\n\\red0\\green128\\blue0;\r\n\\red255\\green128\\blue0;\r\n\\red255\\green0\\blue0;}\r\n";
        public const string RTF_HEAD2 = "\\viewkind4\\uc1\\pard\\fs20\\f0\r\n";
        public const string RTF_FOOT = "}";

        /// <summary>
        /// Resets bold and italic and selects color 1 at the start of each entry, so formatting
        /// from the previous entry does not carry over.
        /// </summary>
        private const string RTF_PRE = @"\b0\i0\cf1";

        private const string RTF_NL = "\\par\r\n";

        private const string RTF_C_DEF = @"\cf1";
        private const string RTF_C_LOC = @"\cf2";
        private const string RTF_C_EXC = @"\cf3";
        private const string RTF_C_VERBOSE = @"\cf4";
        private const string RTF_C_INFO = @"\cf5";
        private const string RTF_C_WARNING = @"\cf6";

        private const string RTF_C_ERROR = @"\cf7";



        public RtfMessageFormater()
        {
            this.WriteAdditionalInfo = true;
            this.WriteLocation = true;
            this.WriteMessagText = true;
            this.WriteTyp = true;
            this.rtf = new StringBuilder();
            rtf.Append(RTF_HEAD);
            rtf.Append(RTF_FONTTBL);
            rtf.Append(RTF_COLORTBL);
            rtf.Append(RTF_HEAD2);
            // Closes the group from RTF_HEAD, so Rtf is valid even before any message is added.
            // Every later insertion goes in front of this brace.
            rtf.Append("}");
        }
        private StringBuilder rtf;

        private readonly String NL = Environment.NewLine;

        public String Rtf
        {
            get
            {
                return rtf.ToString();
            }
        }

        private String dateFormat = "yyyy-MM-dd HH:mm:ss";
        public String DateFormat
        {
            get { return dateFormat; }
            set { dateFormat = value; }
        }
        public bool WriteTyp { get; set; }
       
        public bool WriteMessagText { get; set; }
        public bool WriteLocation { get; set; }
        public bool WriteAdditionalInfo { get; set; }

        public bool SuppressVerbose { get; set; }
        public bool SuppressInfo { get; set; }
        public bool SuppressWarning { get; set; }
        public bool SuppressError { get; set; }

       
        /// <summary>
        /// Types not listed, such as Critical, fall back to color 1.
        /// </summary>
        private string GetTypColor(TraceEventType typ)
        {
            switch (typ)
            {
                case TraceEventType.Information: return RTF_C_INFO;
                case TraceEventType.Warning: return RTF_C_WARNING;
                case TraceEventType.Error: return RTF_C_ERROR;
                case TraceEventType.Verbose: return RTF_C_VERBOSE;
                default: return RTF_C_DEF;
            }
        }
        public bool AppendMessage(Message msg)
        {
            // Suppressed messages return false and leave the document untouched.
            if ((SuppressVerbose && msg.Typ == TraceEventType.Verbose) ||
                (SuppressInfo && msg.Typ == TraceEventType.Information) ||
                (SuppressWarning && msg.Typ == TraceEventType.Warning) ||
                (SuppressError && msg.Typ == TraceEventType.Error))
            {
                return false;
            }
            StringBuilder sb = new StringBuilder();
            sb.Append(RTF_PRE);
            String timeStamp = "[" + DateTime.Now.ToString(dateFormat) + "]";
            sb.Append(timeStamp);
            // Spaces one wider than the bracketed stamp: the default format gives 19 characters,
            // plus 2 brackets is 21, so 22 spaces. Continuation lines then start past the stamp.
            String whitespaceIndent = "".PadLeft(timeStamp.Length + 1, ' ');
            sb.Append(GetTypColor(msg.Typ));

            if (WriteMessagText)
            {
                sb.Append("  \\b ");
                String text = CorrectAndIndent(whitespaceIndent, msg.Text);
                // CorrectAndIndent has already turned line breaks into RTF_NL, so the first match
                // ends the first line. Bold is switched off there and the type label follows that
                // first line.
                int indexOfNl = text.IndexOf(RTF_NL);
                string toAdd = "";
                if (WriteTyp)
                {
                    // For a warning this gives "  (Warning)".
                    toAdd = "  (" + Enum.GetName(msg.Typ.GetType(), msg.Typ) + ")";
                }
                if (indexOfNl >= 0)
                {
                    text = text.Insert(indexOfNl, "\\b0" + toAdd);
                }
                sb.Append(text);

                // For single-line text, bold is turned off and the label is added after the whole
                // text.
                if (indexOfNl < 0)
                {
                    sb.Append("\\b0" + toAdd);
                }


            }

            if (WriteLocation)
            {
                if (msg.Location != null)
                {
                    sb.Append(RTF_NL);
                    sb.Append(RTF_C_LOC);
                    sb.Append(whitespaceIndent);
                    sb.Append(" >> ");
                    sb.Append(CorrectAndIndent(whitespaceIndent, msg.Location));
                }
            }

            // Each data item gets its own header line and is written in italics and indented. A
            // single closing line follows the last item, and an empty array writes neither.
            if (WriteAdditionalInfo && msg.Data != null)
            {
                foreach (object o in msg.Data)
                {
                    sb.Append(RTF_NL);
                    sb.Append(RTF_C_DEF);
                    sb.Append(whitespaceIndent);
                    sb.Append("------ Additional Info ------" + "\\i");
                    sb.Append(RTF_NL);
                    sb.Append(whitespaceIndent);
                    sb.Append(CorrectAndIndent(whitespaceIndent, o.ToString()));
                    sb.Append("\\i0");
                    sb.Append(RTF_NL);
                    sb.Append(whitespaceIndent);
                }
                if (msg.Data.Length > 0)
                {
                    sb.Append("-----------------------------");
                }
            }
            sb.AppendLine(RTF_NL);
            sb.Append(" ");
            // Inserts at two characters before the end. Initially the text ends with a newline and
            // the brace, so the entry goes ahead of that final newline and brace, after any
            // earlier entries.
            rtf = rtf.Insert(rtf.Length - RTF_FOOT.Length - 1, sb.ToString());
            return true;
        }

        /// <summary>
        /// Order matters: backslashes are doubled before braces are escaped, or the backslash added
        /// for each brace would be doubled too. Environment newlines and bare "\n" both become
        /// RTF_NL plus the indent. For example, "a{b}" followed by a newline and "c" becomes
        /// a\{b\}, a paragraph mark, the indent, then c.
        /// </summary>
        private string CorrectAndIndent(string indent, string source)
        {
            String cleanString = source.Replace(NL, "\n"); ;
            cleanString = cleanString.Replace(@"\", @"\\"); // Backslach must be escaped
            cleanString = cleanString.Replace("{", @"\{").Replace("}", @"\}");
            return cleanString.Replace("\n", RTF_NL + indent);
        }
    }
}
