/*
 * Holds the platform's XML namespaces, a compiled schema set built from embedded resources, and
 * helpers that query and write XML in those namespaces. A static constructor fills every field
 * once, before the class is first used. Reading goes through two resolvers bound to the same
 * prefixes dn, descr and hc: the private NamespaceResolver for XPathNavigator queries and the
 * public NamespaceManager for the XmlNode extension methods. Writing goes through El, StartEl and
 * Attr, and the Value overloads send each boxed value to the matching XmlWriter.WriteValue call.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.IO;
using System.Xml.Serialization;
using System.Xml.XPath;
using SoltaNor.Properties;

namespace SoltaNor.Persistence
{
    public static class Xml
    {
        /// <summary>
        /// Namespace that StartEl puts every written element into, under the prefix dn.
        /// </summary>
        public static readonly string NS;
        public static readonly string NS_d;
        public static readonly string NS_hc;

        /// <summary>
        /// Gets one schema per namespace and is compiled inside the static constructor, so it is
        /// complete before any member can be used.
        /// </summary>
        public static readonly XmlSchemaSet Schemas;

        /// <summary>
        /// Used by Select and SelectSingle; it maps the same prefixes as NamespaceManager.
        /// </summary>
        private static readonly IXmlNamespaceResolver resolver;

        public static readonly XmlNamespaceManager NamespaceManager;

        private class NamespaceResolver : IXmlNamespaceResolver
        {
            private IDictionary<string, string> nsResolver;

            /// <summary>
            /// Built on first access and not in a constructor; it reads the static NS fields, which
            /// are already set because the resolver is only queried after the static constructor
            /// has run.
            /// </summary>
            private IDictionary<string, string> NsResolver
            {
                get
                {
                    if (nsResolver == null)
                    {
                        nsResolver = new Dictionary<string, string>();
                        nsResolver.Add("dn", NS);
                        nsResolver.Add("descr", NS_d);
                        nsResolver.Add("hc", NS_hc);
                    }
                    return nsResolver;
                }
            }

            #region IXmlNamespaceResolver Members

            /// <summary>
            /// Returns the same three mappings whatever scope is requested.
            /// </summary>
            public IDictionary<string, string> GetNamespacesInScope(XmlNamespaceScope scope)
            {
                return NsResolver;
            }

            public string LookupNamespace(string prefix)
            {
                // An unknown prefix throws KeyNotFoundException from the dictionary indexer
                // instead of returning null.
                return NsResolver[prefix];
            }

            public string LookupPrefix(string namespaceName)
            {
                // Linear scan that returns the first prefix whose namespace matches, or null when
                // none does.
                foreach (KeyValuePair<string, string> entry in NsResolver)
                    if (entry.Value.Equals(namespaceName)) return entry.Key;
                return null;
            }

            #endregion
        }

        /// <summary>
        /// Order matters here: the namespace strings must be set before
        /// NamespaceManager.AddNamespace reads them, and all schemas must be added before Compile.
        /// If a schema fails to load, the constructor throws and every later use of the class
        /// raises TypeInitializationException.
        /// </summary>
        static Xml()
        {
            NS = "http://soltanors.example";
            NS_d = "http://soltanors.example/description";
            NS_hc = "http://soltanors.example/helpcontent";

            Schemas = new XmlSchemaSet();

            resolver = new NamespaceResolver();

            NamespaceManager = new XmlNamespaceManager(new NameTable());
            NamespaceManager.AddNamespace("dn", NS);
            NamespaceManager.AddNamespace("descr", NS_d);
            NamespaceManager.AddNamespace("hc", NS_hc);

            AddSchema(NS, Resources.SchemaProject);
            AddSchema(NS_d, Resources.SchemaDescription);
            AddSchema(NS_hc, Resources.SchemaHelpContent);
            Schemas.Compile();
        }

        /// <summary>
        /// Empty; calling it forces the static constructor to run, so schema loading happens at a
        /// chosen point instead of at the first real use.
        /// </summary>
        public static void Init() { }

        private static void AddSchema(string ns, string schemaContent)
        {
            using (var reader = new StringReader(schemaContent))
            {
                // The XmlReader is closed explicitly once Schemas.Add has consumed it, and the
                // using block disposes the underlying StringReader.
                XmlReader r = XmlReader.Create(reader);
                Schemas.Add(ns, r);
                r.Close();
            }
        }

        #region Serialisierungs-Helfer

        public static XPathNodeIterator Select(XPathNavigator nav, string exp)
        {
            return nav.Select(exp, resolver);
        }

        public static XPathNavigator SelectSingle(XPathNavigator nav, string exp)
        {
            return nav.SelectSingleNode(exp, resolver);
        }

        /// <summary>
        /// Lazy iterator: the query only runs on first enumeration, and matches that are attributes
        /// or text nodes are skipped.
        /// </summary>
        public static IEnumerable<XmlElement> SelectElements(this XmlNode node, string path)
        {
            var nodes = node.SelectNodes(path, NamespaceManager);
            // SelectNodes can return null, and in that case the sequence is simply empty.
            if (nodes != null)
                foreach (XmlNode n in nodes)
                    if (n is XmlElement)
                        yield return (XmlElement)n;
        }

        /// <summary>
        /// Turns each match into text: the inner text of an element, or the value of a text node or
        /// attribute. Other node kinds, such as comments, are dropped.
        /// </summary>
        public static IEnumerable<string> SelectStrings(this XmlNode node, string path)
        {
            var nodes = node.SelectNodes(path, NamespaceManager);
            if (nodes != null)
                foreach (XmlNode n in nodes)
                {
                    if (n is XmlElement)
                        yield return ((XmlElement)n).InnerText;
                    else if (n is XmlText)
                        yield return ((XmlText)n).Value;
                    else if (n is XmlAttribute)
                        yield return ((XmlAttribute)n).Value;
                }
        }

        public static XmlElement SelectElement(this XmlNode node, string path)
        {
            // Returns null both when nothing matches and when the first match is not an element.
            var n = node.SelectSingleNode(path, NamespaceManager);
            return n as XmlElement;
        }

        /// <summary>
        /// Applies the same text rules as SelectStrings to the first match only, and returns null
        /// for no match or an unsupported node kind.
        /// </summary>
        public static string SelectString(this XmlNode node, string path)
        {
            var n = node.SelectSingleNode(path, NamespaceManager);
            if (n is XmlElement) return n.InnerText;
            if (n is XmlText) return n.Value;
            if (n is XmlAttribute) return n.Value;
            return null;
        }

        /// <summary>
        /// Writes one complete element in NS with the value as its content; the value must be of a
        /// type that Value(object) accepts.
        /// </summary>
        public static void El(XmlWriter w, string name, object value)
        {
            StartEl(w, name);
            Value(w, value);
            EndEl(w);
        }

        public static void StartEl(XmlWriter w, string name)
        {
            w.WriteStartElement("dn", name, NS);
        }

        public static void EndEl(XmlWriter w)
        {
            w.WriteEndElement();
        }

        /// <summary>
        /// The attribute name gets no namespace, unlike the elements written by StartEl.
        /// </summary>
        public static void Attr(XmlWriter w, string name, object value)
        {
            w.WriteStartAttribute(name);
            Value(w, value);
            w.WriteEndAttribute();
        }

        /// <summary>
        /// Dispatches on the runtime type; a null value throws ArgumentNullException, and an
        /// unlisted type throws ArgumentException naming that type.
        /// </summary>
        public static void Value(XmlWriter w, object value)
        {
            if (value == null) throw new ArgumentNullException("value");
            // Byte and short are widened to int first. For example, a boxed (short)7 reaches
            // Value(w, int) and is written as 7. A boxed enum does not match the numeric tests and
            // falls through to the Enum branch.
            if (value is string) Value(w, (string)value);
            else if (value is bool) Value(w, (bool)value);
            else if (value is byte) Value(w, Convert.ToInt32((byte)value));
            else if (value is short) Value(w, Convert.ToInt32((short)value));
            else if (value is int) Value(w, (int)value);
            else if (value is long) Value(w, (long)value);
            else if (value is float) Value(w, (float)value);
            else if (value is double) Value(w, (double)value);
            else if (value is decimal) Value(w, (decimal)value);
            else if (value is DateTime) Value(w, (DateTime)value);
            else if (value is Enum) Value(w, (Enum)value);
            else if (value is IXmlSerializable) Value(w, (IXmlSerializable)value);
            else throw new ArgumentException("Der Datentyp '" + value.GetType().FullName + "' wird nicht unterstützt.");
        }

        public static void Value(XmlWriter w, bool value)
        {
            w.WriteValue(value);
        }

        public static void Value(XmlWriter w, DateTime value)
        {
            w.WriteValue(value);
        }

        public static void Value(XmlWriter w, decimal value)
        {
            w.WriteValue(value);
        }

        public static void Value(XmlWriter w, double value)
        {
            w.WriteValue(value);
        }

        public static void Value(XmlWriter w, int value)
        {
            w.WriteValue(value);
        }

        public static void Value(XmlWriter w, long value)
        {
            w.WriteValue(value);
        }

        public static void Value(XmlWriter w, float value)
        {
            w.WriteValue(value);
        }

        public static void Value(XmlWriter w, string value)
        {
            w.WriteValue(value);
        }

        public static void Value(XmlWriter w, IXmlSerializable value)
        {
            // Delegates to the object's own WriteXml, which writes into whatever element is
            // currently open on w.
            value.WriteXml(w);
        }

        /// <summary>
        /// Writes the member name, not the number. A combined flags value is written as its names
        /// joined by commas, as Enum.Parse reads it.
        /// </summary>
        public static void Value(XmlWriter w, Enum value)
        {
            w.WriteValue(value.ToString());
        }
        #endregion
    }
}
