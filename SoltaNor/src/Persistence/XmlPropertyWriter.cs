/*
 * Stores typed values as strings in a dictionary keyed by property name, and WriteToXml later
 * emits one property element per entry. Numbers and bools are converted with XmlConvert, so the
 * text is the same whatever the thread culture is. Objects serialize themselves into a fragment
 * string that is flagged as XML. When a dictionary is passed in, every write lands directly in it.
 * XmlPropertyStorage relies on this by giving one dictionary to both its reader base and its
 * writer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace SoltaNor.Persistence
{
    /// <summary>
    /// Collects properties and writes them as <c>dn:property</c> elements, in the form that
    /// <see cref="XmlPropertyReader"/> reads: the text of the value, <c>#null#</c> for a null
    /// string, enum member names, <see cref="XmlConvert"/> formats, and inner XML marked
    /// <c>typ="xml"</c> for objects and raw XML.
    /// </summary>
    public class XmlPropertyWriter : IPropertyWriter
    {
        /// <summary>
        /// Holds one entry per name, because a later write of the same name replaces the earlier
        /// entry.
        /// </summary>
        private readonly IDictionary<string, PropertyWrapper> props;

        public XmlPropertyWriter()
        {
            this.props = new Dictionary<string, PropertyWrapper>();
        }

        /// <summary>
        /// Keeps the caller's dictionary itself, not a copy, so every write here also changes what
        /// the caller and any other holder of that dictionary see.
        /// </summary>
        public XmlPropertyWriter(IDictionary<string, PropertyWrapper> props)
        {
            this.props = props;
        }

        /// <summary>
        /// Uses indexer assignment rather than Add, so writing an existing name overwrites it
        /// instead of throwing.
        /// </summary>
        private void Put(string name, string value, bool xml)
        {
            props[name] = new PropertyWrapper(name, value, xml);
        }

        /// <summary>
        /// A null string is stored as the marker text "#null#" so it stays distinguishable from an
        /// empty string.
        /// </summary>
        public void WriteProperty(string name, string value) { Put(name, value ?? "#null#", false); }
        /// <summary>
        /// XmlConvert gives culture-invariant text, e.g. true becomes "true" and 1.5 becomes "1.5"
        /// even under a culture that uses a decimal comma.
        /// </summary>
        public void WriteProperty(string name, bool value) { Put(name, XmlConvert.ToString(value), false); }
        public void WriteProperty(string name, long value) { Put(name, XmlConvert.ToString(value), false); }
        public void WriteProperty(string name, int value) { Put(name, XmlConvert.ToString(value), false); }
        public void WriteProperty(string name, short value) { Put(name, XmlConvert.ToString(value), false); }
        public void WriteProperty(string name, byte value) { Put(name, XmlConvert.ToString(value), false); }
        public void WriteProperty(string name, float value) { Put(name, XmlConvert.ToString(value), false); }
        public void WriteProperty(string name, double value) { Put(name, XmlConvert.ToString(value), false); }
        public void WriteProperty(string name, decimal value) { Put(name, XmlConvert.ToString(value), false); }

        public void WritePropertyEnum(string name, object value)
        {
            // Stores the member name that ToString gives. A null value throws here.
            Put(name, value.ToString(), false);
        }

        public void WritePropertyObject(string name, IXmlSerializable value)
        {
            // Fragment conformance lets the object write several top-level nodes or bare text, and
            // omitting the declaration lets the string be embedded inside the property element.
            var sw = new StringWriter();
            using (XmlWriter w = XmlWriter.Create(sw, new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment, OmitXmlDeclaration = true }))
            {
                value.WriteXml(w);
            }
            // Runs after the using block so the XmlWriter has been disposed and has flushed its
            // buffered output into sw.
            Put(name, sw.ToString(), true);
        }

        public void WritePropertyRaw(string name, string xml)
        {
            // Stored unchanged and later written with WriteRaw, so the caller must supply
            // well-formed XML; nothing is escaped.
            Put(name, xml, true);
        }

        /// <summary>
        /// Writes all collected properties into the open element of <paramref name="w"/>.
        /// </summary>
        public void WriteToXml(XmlWriter w)
        {
            // Output order follows the dictionary's enumeration order, which Dictionary does not
            // define.
            foreach (PropertyWrapper p in props.Values)
            {
                Xml.StartEl(w, "property");
                Xml.Attr(w, "name", p.name);
                if (p.xml)
                {
                    // The attribute must come before the raw content, because XmlWriter cannot add
                    // attributes once element content has started.
                    Xml.Attr(w, "typ", "xml");
                    // A null raw value yields an empty element rather than an exception.
                    w.WriteRaw(p.value ?? "");
                }
                else
                    w.WriteString(p.value);
                Xml.EndEl(w);
            }
        }
    }

    /// <summary>
    /// Reads and writes one group of properties.
    /// </summary>
    public interface IPropertyStorage : IPropertyReader, IPropertyWriter
    {
    }

    /// <summary>
    /// Reads and writes the properties of one settings group directly in its dictionary.
    /// </summary>
    public class XmlPropertyStorage : XmlPropertyReader, IPropertyStorage
    {
        /// <summary>
        /// Shares its dictionary with the reader base, so both sides work on the same entries.
        /// </summary>
        private readonly XmlPropertyWriter writer;

        /// <summary>
        /// The same dictionary instance goes to the base reader and to the writer, so values
        /// written through this object land in the dictionary the reader was built on.
        /// </summary>
        public XmlPropertyStorage(IDictionary<string, PropertyWrapper> props) : base(props)
        {
            writer = new XmlPropertyWriter(props);
        }

        public void WriteProperty(string name, string value) { writer.WriteProperty(name, value); }
        public void WriteProperty(string name, bool value) { writer.WriteProperty(name, value); }
        public void WriteProperty(string name, long value) { writer.WriteProperty(name, value); }
        public void WriteProperty(string name, int value) { writer.WriteProperty(name, value); }
        public void WriteProperty(string name, short value) { writer.WriteProperty(name, value); }
        public void WriteProperty(string name, byte value) { writer.WriteProperty(name, value); }
        public void WriteProperty(string name, float value) { writer.WriteProperty(name, value); }
        public void WriteProperty(string name, double value) { writer.WriteProperty(name, value); }
        public void WriteProperty(string name, decimal value) { writer.WriteProperty(name, value); }
        public void WritePropertyEnum(string name, object value) { writer.WritePropertyEnum(name, value); }
        public void WritePropertyObject(string name, IXmlSerializable value) { writer.WritePropertyObject(name, value); }
        public void WritePropertyRaw(string name, string xml) { writer.WritePropertyRaw(name, xml); }
    }
}
