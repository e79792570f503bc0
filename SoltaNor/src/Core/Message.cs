using System;
using System.Diagnostics;
namespace SoltaNor.Core
{
    /// <summary>
    /// Some information that can be stored in a message logger.
    /// </summary>
    [Serializable]
    public struct Message
    {
        /// <summary>
        /// Message is a struct. Copies share the data array, and setting Location changes only the
        /// copy it is called on.
        /// </summary>
        readonly TraceEventType typ;
        readonly string source;
        readonly DateTime time;
        readonly int id;
        readonly string text;
        string location;
        readonly object[] data;

        /// <summary>
        /// Gets the message type.
        /// </summary>
        public TraceEventType Typ { get { return typ; } }

        /// <summary>
        /// Gets the time when the message was created
        /// </summary>
        public DateTime Time { get { return time; } }

        /// <summary>
        /// Gets the message id.
        /// </summary>
        public int Id { get { return id; } }

        /// <summary>
        /// Gets a message source description.
        /// </summary>
        public string Source { get { return source; } }

        /// <summary>
        /// Gets the text associated with the message.
        /// </summary>
        public string Text { get { return text; } }

        /// <summary>
        /// Gets or sets an information where a node can be found that is associated with this message.
        /// </summary>
        public string Location
        {
            get
            {
                return location;
            }
            set
            {
                location = value;
            }
        }


        /// <summary>
        /// Gets a set of data that is related to the message.
        /// </summary>
        public object[] Data { get { return data; } }

        public Message(TraceEventType typ, string source, int id, string text, string location, params object[] data)
        {
            // This is the local time of construction, not of the traced event.
            this.time = DateTime.Now;
            this.typ = typ;
            this.source = source;
            this.id = id;
            this.text = text;
            this.location = location;
            this.data = data;
        }

        public Message(TraceEventType typ, string source, int id, string text, params object[] data)
            : this(typ, source, id, text, null, data)
        {}

        /// <summary>
        /// Data is null here, not an empty array, so readers of Data must allow null. A call with
        /// no extra arguments binds to this overload.
        /// </summary>
        public Message(TraceEventType typ, string source, int id, string text)
            : this(typ, source, id, text, null, null)
        {}
    }
}
