/*
 * Writes log messages as an indented UTF-8 XML document under a Log root element. The constructor
 * opens the root and stamps it with the current local time. Each WriteMessage call then appends
 * one Message element, and Close must come last to end the root and close the writer.
 */
using System;
using System.Diagnostics;
using System.Xml;
using System.Text;
using SoltaNor.Core;

namespace SoltaNor.WinApp
{
    internal class XmlMessageFormatter
    {
	    private readonly XmlWriter writer;
        /// <summary>
        /// Per-instance sequence number, starting at 0, written as each message's id attribute.
        /// </summary>
        private long cnt;

	    public XmlMessageFormatter(string outFile)
	    {
		    var sett = new XmlWriterSettings {Indent = true, IndentChars = "  ", Encoding = Encoding.UTF8};

            writer = XmlWriter.Create(outFile, sett);
            InitWriter();
	    }

	    public XmlMessageFormatter(XmlWriter writer)
	    {
	        this.writer = writer;
            InitWriter();
	    }

	    private void InitWriter()
	    {
		    writer.WriteStartElement("Log");
		    writer.WriteAttributeString("saved", DateTime.Now.ToString());
	    }

        private void WriteStringWithBreaks(XmlWriter w, string elementName, string text)
        {
	        w.WriteStartElement(elementName);

            // Splitting on newline and trimming each line turns "a\r\nb" into the text a, an empty
            // Lb element, then the text b. Leading and trailing spaces on each line are dropped
            // too.
            var lines = text.Split('\n');

            for (var i = 0; i < lines.Length; i++)
            {
                if (i > 0)
                {
                    w.WriteStartElement("Lb");
                    w.WriteEndElement();
                }
                w.WriteString(lines[i].Trim());
            }

            w.WriteEndElement();
        }

        public void WriteMessage(Message msg)
        {
            writer.WriteStartElement("Message");
            writer.WriteAttributeString("id", (cnt++).ToString());
            writer.WriteElementString("Time", msg.Time.ToString());
            writer.WriteElementString("Id", msg.Id.ToString());
            writer.WriteElementString("Typ", Enum.GetName(typeof(TraceEventType), msg.Typ));
            writer.WriteElementString("Source", msg.Source);
            WriteStringWithBreaks(writer, "Text", msg.Text);
            if (null != msg.Location)
            {
                WriteStringWithBreaks(writer, "Location", msg.Location);
            }
            if (null != msg.Data)
            {
                writer.WriteStartElement("Data");
                foreach (var obj in msg.Data)
                    WriteStringWithBreaks(writer, "Object", null != obj ? obj.ToString() : "null");
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

	    public void Close()
	    {
            // Ends the Log root opened by InitWriter. With the XmlWriter constructor, this also
            // closes the caller's writer.
            writer.WriteEndElement();
		    writer.Close();
	    }
    }
}
