/*
 * Formats trace messages as text and writes them to a TextWriter, colouring console output by
 * severity. WriteMessage builds a header from the event type and an optional timestamp, then adds
 * the text, the location and any data items. Every continuation line is indented to the header
 * width. Begin and End wrap the single write so the console colour is swapped and then restored.
 */
using System;
using System.Text;
using System.IO;
using System.Diagnostics;

namespace SoltaNor.Core {
  public class MessageWriter {
    private static readonly string NL = Environment.NewLine;
    private const ConsoleColor DEFAULT_COLOR = ConsoleColor.DarkGray;
    private const ConsoleColor VERBOSE_COLOR = ConsoleColor.Gray;
    private const ConsoleColor INFO_COLOR = ConsoleColor.White;
    private const ConsoleColor WARNING_COLOR = ConsoleColor.Yellow;
    private const ConsoleColor ERROR_COLOR = ConsoleColor.Red;
    private const ConsoleColor CRITICAL_COLOR = ConsoleColor.Magenta;

    private readonly TextWriter writer;
    /// <summary>
    /// True only for the parameterless constructor, which writes to Console.Out; only then are
    /// console colours changed.
    /// </summary>
    private readonly bool console;
    /// <summary>
    /// Colour saved by Begin and put back by End.
    /// </summary>
    private ConsoleColor tmpColor;
    private string dateFormat = "yyyy-MM-dd HH:mm:ss";

    public MessageWriter(TextWriter w) {
      WriteTimeStamp = true;
      WriteMessagText = true;
      WriteLocation = true;
      WriteData = true;
      console = false;
      writer = w;
    }

    public MessageWriter() {
      WriteTimeStamp = true;
      WriteMessagText = true;
      WriteLocation = true;
      WriteData = true;
      console = true;
      writer = Console.Out;
    }

    public string DateFormat {
      get {
        return dateFormat;
      }
      set {
        dateFormat = value;
      }
    }

    public bool WriteTimeStamp { get; set; }
    public bool WriteMessagText { get; set; }
    public bool WriteLocation { get; set; }
    public bool WriteData { get; set; }
    /// <summary>
    /// Only Verbose, Information, Warning and Error can be suppressed; these flags never filter
    /// Critical or other types.
    /// </summary>
    public bool SuppressVerbose { get; set; }
    public bool SuppressInformation { get; set; }
    public bool SuppressWarning { get; set; }
    public bool SuppressError { get; set; }

    public void WriteMessage(Message msg) {
      // A null writer passed to the TextWriter constructor turns every call into a no-op.
      if(writer == null || (SuppressVerbose && msg.Typ == TraceEventType.Verbose) || (SuppressInformation && msg.Typ == TraceEventType.Information) || (SuppressWarning && msg.Typ == TraceEventType.Warning) || (SuppressError && msg.Typ == TraceEventType.Error)) {
        return;
      }
      var sb = new StringBuilder();
      sb.Append("[");
      sb.Append(Enum.GetName(msg.Typ.GetType(), msg.Typ));
      sb.Append("] ");
      if(WriteTimeStamp) {
        sb.Append("[");
        sb.Append(DateTime.Now.ToString(dateFormat));
        sb.Append("] ");
      }
      // Continuation lines are padded with as many spaces as the header is long; for "[Error] "
      // without a timestamp that is eight spaces.
      var indent = "".PadLeft(sb.Length, ' ');

      if(WriteMessagText) {
        sb.Append(CorrectAndIndent(indent, msg.Text));
      }
      if(WriteLocation && msg.Location != null) {
        sb.Append(NL);
        sb.Append(indent);
        sb.Append(">> ");
        sb.Append(msg.Location);
      }
      if(WriteData && msg.Data != null) {
        // Each data item gets its own separator line, followed by its ToString text.
        foreach(object data in msg.Data) {
          sb.Append(NL);
          sb.Append(indent);
          sb.Append("------- Additional -------");
          sb.Append(NL);
          sb.Append(indent);
          sb.Append(CorrectAndIndent(indent, data.ToString()));
        }
      }
      sb.Append(NL);
      Begin(msg.Typ);
      writer.Write(sb.ToString());
      End();
    }

    private string CorrectAndIndent(string indent, string source) {
      // CRLF is first folded to LF, so each line break, whichever convention it used, becomes
      // exactly one NL plus the indent.
      return source.Replace("\r\n", "\n").Replace("\n", NL + indent);
    }

    private void Begin(TraceEventType typ) {
      if(!console) {
        return;
      }
      // The current colour is saved before switching; types without a case fall to DarkGray.
      tmpColor = Console.ForegroundColor;
      switch(typ) {
      case TraceEventType.Critical: Console.ForegroundColor = CRITICAL_COLOR; break;
      case TraceEventType.Error: Console.ForegroundColor = ERROR_COLOR; break;
      case TraceEventType.Information: Console.ForegroundColor = INFO_COLOR; break;
      case TraceEventType.Warning: Console.ForegroundColor = WARNING_COLOR; break;
      case TraceEventType.Verbose: Console.ForegroundColor = VERBOSE_COLOR; break;
      default: Console.ForegroundColor = DEFAULT_COLOR; break;
      }
    }

    private void End() {
      if(!console) {
        return;
      }
      Console.ForegroundColor = tmpColor;
    }
  }
}
