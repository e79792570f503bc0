/*
 * Loads dn:property elements from XML into a dictionary keyed by property name and returns them as
 * typed values. Each entry is a PropertyWrapper holding the text and a flag for xml format. The
 * typed readers return the given default for missing names and for xml-format entries; those
 * entries are readable as raw text, as a string or through IXmlSerializable. The dictionary is
 * either private or the one passed to the constructor, so reading can add to a caller's
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.IO;

namespace SoltaNor.Persistence
{
    public class XmlPropertyReader : IPropertyReader
    {
        private readonly IDictionary<string, PropertyWrapper> props;

        public XmlPropertyReader()
        {
            this.props = new Dictionary<string, PropertyWrapper>();
        }

        /// <summary>
        /// Shares the given dictionary: ReadFromXml writes into it, and the read methods see
        /// entries the caller placed there.
        /// </summary>
        public XmlPropertyReader(IDictionary<string, PropertyWrapper> props)
        {
            this.props = props;
        }

        [Obsolete]
        /// <summary>
        /// Liest eine Knotenkonfiguration als xml-Element.
        /// </summary>
        /// <param name="nav">Das Element, das die Daten enthält.</param>
        public void ReadFromXml(XPathNavigator nav)
        {
            if (nav == null) { throw new NullReferenceException(); }
            XPathNodeIterator nit = Xml.Select(nav, "dn:property");
            while (nit.MoveNext())
            {
                string name = Xml.SelectSingle(nit.Current, "@name").Value;
                XPathNavigator typ = Xml.SelectSingle(nit.Current, "@typ");
                // A missing typ attribute means base format; only the exact value xml keeps the
                // inner markup, and every other value reads the element's text.
                string format = typ != null ? typ.Value : "base";
                string value;
                if (format == "xml")
                {
                    value = nit.Current.InnerXml;
                }
                else
                {
                    value = nit.Current.Value;
                }
                PropertyWrapper pw = new PropertyWrapper(name, value, "xml".Equals(format));
                // A later property with the same name replaces the earlier one.
                props[name] = pw;
            }
        }

        /// <summary>
        /// Liest eine Knotenkonfiguration als xml-Element.
        /// </summary>
        /// <param name="e">Das Element, das die Daten enthält.</param>
        public void ReadFromXml(XmlElement e)
        {
            if (e == null) { throw new ArgumentNullException(); }
            foreach (XmlElement propXml in SoltaNor.Persistence.Xml.SelectElements(e, "dn:property"))
            {
                string name = propXml.GetAttribute("name");
                string typeAttr = propXml.GetAttribute("typ");
                // A missing or empty typ attribute counts as base, matching the navigator
                // overload.
                string format = String.IsNullOrEmpty(typeAttr) ? "base" : typeAttr;
                string value;
                if (format == "xml")
                {
                    value = propXml.InnerXml;
                }
                else
                {
                    // InnerText concatenates all descendant text, so markup inside a base property
                    // is dropped.
                    value = propXml.InnerText;
                }
                PropertyWrapper pw = new PropertyWrapper(name, value, "xml".Equals(format));
                props[name] = pw;
            }
        }

        public bool ContainsProperty(String name)
        {
            return props.ContainsKey(name);
        }

        public string ReadPropertyAsString(String name, String def)
        {
            if (!props.ContainsKey(name)) { return def; }
            // The text #null# stands for a null string, while ReadPropertyRaw returns it
            // unchanged; unlike the typed readers, this one also returns xml-format entries as
            // their markup.
            if (props[name].value == "#null#") { return null; }
            return props[name].value;
        }

        public bool ReadPropertyAsBoolean(string name, bool def)
        {
            if (!props.ContainsKey(name) || props[name].xml) { return def; }
            // XmlConvert uses culture-independent XML Schema forms: true, false, 1 and 0 are
            // accepted, and any other text throws FormatException rather than returning the
            // default.
            return XmlConvert.ToBoolean(props[name].value);
        }

        public byte ReadPropertyAsByte(String name, byte def)
        {
            if (!props.ContainsKey(name) || props[name].xml) { return def; }
            // Out-of-range text such as 300 throws OverflowException instead of falling back to
            // def.
            return XmlConvert.ToByte(props[name].value);
        }

        public short ReadPropertyAsInt16(String name, short def)
        {
            if (!props.ContainsKey(name) || props[name].xml) { return def; }
            return XmlConvert.ToInt16(props[name].value);
        }

        public int ReadPropertyAsInt32(String name, int def)
        {
            if (!props.ContainsKey(name) || props[name].xml) { return def; }
            return XmlConvert.ToInt32(props[name].value);
        }

        public long ReadPropertyAsInt64(string name, long def)
        {
            if (!props.ContainsKey(name) || props[name].xml) { return def; }
            return XmlConvert.ToInt64(props[name].value);
        }

        public float ReadPropertyAsSingle(string name, float def)
        {
            if (!props.ContainsKey(name) || props[name].xml) { return def; }
            // Schema forms such as INF and -INF are accepted, and a decimal point is required;
            // text with a comma, such as 1,5, throws FormatException.
            return XmlConvert.ToSingle(props[name].value);
        }

        public double ReadPropertyAsDouble(string name, double def)
        {
            if (!props.ContainsKey(name) || props[name].xml) { return def; }
            return XmlConvert.ToDouble(props[name].value);
        }

        public decimal ReadPropertyAsDecimal(string name, decimal def)
        {
            if (!props.ContainsKey(name) || props[name].xml) { return def; }
            return XmlConvert.ToDecimal(props[name].value);
        }

        public Enum ReadPropertyAsEnum(string name, Enum def, Type enumType)
        {
            if (!props.ContainsKey(name) || props[name].xml) { return def; }
            try
            {
                // Enum.Parse is case-sensitive here and accepts member names, numeric text and
                // comma-separated flag names. An unknown name gives def, while numeric text
                // outside the defined members still parses.
                return (Enum)Enum.Parse(enumType, props[name].value);
            }
            catch (ArgumentException)
            {
                return def;
            }
        }

        public T ReadPropertyAsEnum<T>(string name, T def)
        {
            if (!props.ContainsKey(name) || props[name].xml) { return def; }
            try
            {
                // The enum type comes from the runtime type of def, so def must be a boxed enum
                // value of the wanted type.
                return (T)Enum.Parse(def.GetType(), props[name].value);
            }
            catch (ArgumentException)
            {
                return def;
            }
        }

        /// <summary>
        /// Fills the given object in place, and only for xml-format entries with non-blank content;
        /// otherwise the object is left untouched.
        /// </summary>
        public void ReadPropertyAsObject(string name, IXmlSerializable value)
        {
            if (!props.ContainsKey(name) || !props[name].xml) { return; }
            if (props[name].value == null || props[name].value.Trim().Length <= 0) { return; }
            // Prefixes an XML declaration to the stored markup and hands a reader over that text
            // to the object's ReadXml.
            string xml = "<?xml version=\"1.0\"?>\n" + props[name].value;
            System.IO.StringReader r = new System.IO.StringReader(xml);
            XmlReader xr = XmlReader.Create(r);
            value.ReadXml(xr);
            xr.Close();
        }

        public string ReadPropertyRaw(string name, string def)
        {
            if (!props.ContainsKey(name)) { return def; }
            return props[name].value;
        }

    }
}
