using System;
using System.ComponentModel;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using SoltaNor.Model;
using SoltaNor.Persistence;

namespace SoltaNor.Core
{
    /// <summary>
    /// Stores the values that the user gave to the unconnected in ports of a node, and gives
    /// them back to the ports with <see cref="InPort.UpdateToken"/> on restore.
    /// Values that a type converter writes as text (numbers, strings, points, rectangles ...),
    /// enums and <see cref="IXmlSerializable"/> objects of a type the port supports are stored.
    /// </summary>
    public class InPortPersistenceExt : IExtension<INode>
    {
        public const string EXT_ID = "DNCore:InPortPersistence";
        private const string TYPE_SUFFIX = ".type";
        private const string STATE_SUFFIX = ".state";

        private INode node;

        public string Id
        {
            get { return EXT_ID; }
        }

        public void AfterAttaching(INode n)
        {
            node = n;
        }

        public void AfterDetaching(INode n)
        {
            node = null;
        }

        public void AfterRestoring() { }

        public bool IsUsingStorage
        {
            get { return true; }
        }

        public void OnStore(IPropertyWriter pw)
        {
            foreach (InPort p in node.GetChildrenByType<InPort>())
            {
                Token t = p.CurrentToken;
                if (p.IsConnected || t.State == TokenState.NotSet || t.Value == null)
                    continue;
                object v = t.Value;
                if (v is IXmlSerializable)
                    pw.WritePropertyObject(p.Name, (IXmlSerializable)v);
                else if (v is Enum)
                    pw.WritePropertyEnum(p.Name, v);
                else if (Converts(v.GetType()))
                    pw.WriteProperty(p.Name, TypeDescriptor.GetConverter(v).ConvertToInvariantString(v));
                else
                    continue;
                pw.WriteProperty(p.Name + TYPE_SUFFIX, v.GetType().FullName);
                pw.WritePropertyEnum(p.Name + STATE_SUFFIX, t.State);
            }
        }

        public void OnRestore(IPropertyReader pr)
        {
            foreach (InPort p in node.GetChildrenByType<InPort>())
            {
                string typeName = pr.ReadPropertyAsString(p.Name + TYPE_SUFFIX, null);
                if (p.IsConnected || typeName == null || !pr.ContainsProperty(p.Name))
                    continue;
                Type type = FindType(p, typeName);
                if (type == null)
                    continue;
                object value;
                if (typeof(IXmlSerializable).IsAssignableFrom(type))
                {
                    var o = (IXmlSerializable)Activator.CreateInstance(type, true);
                    pr.ReadPropertyAsObject(p.Name, o);
                    value = o;
                }
                else if (type.IsEnum)
                    value = pr.ReadPropertyAsEnum(p.Name, (Enum)Enum.ToObject(type, 0), type);
                else if (Converts(type))
                    value = TypeDescriptor.GetConverter(type).ConvertFromInvariantString(pr.ReadPropertyAsString(p.Name, null));
                else
                    continue;
                p.UpdateToken(new Token(value, pr.ReadPropertyAsEnum(p.Name + STATE_SUFFIX, TokenState.Valid)));
            }
        }

        /// <summary>
        /// True for types whose values a type converter writes as text and reads back.
        /// </summary>
        private static bool Converts(Type t)
        {
            TypeConverter c = TypeDescriptor.GetConverter(t);
            return c.CanConvertTo(typeof(string)) && c.CanConvertFrom(typeof(string));
        }

        /// <summary>
        /// The stored type among the types the port supports, else a framework type of that name.
        /// </summary>
        private static Type FindType(InPort p, string typeName)
        {
            foreach (Type t in p.SupportedTypes)
                if (t.FullName == typeName)
                    return t;
            return Type.GetType(typeName);
        }
    }
}
