/*
 * Writes named properties to a persistence target and is what IStorable.OnStore receives. It has
 * one overload per primitive type, matching the ReadPropertyAs methods of IPropertyReader, plus
 * enum, XML-serializable object and raw XML forms.
 */
using System.Xml.Serialization;

namespace SoltaNor.Persistence
{
    /// <summary>
    /// Schnittstelle für Schreibanfragen auf ein Persistenzobjekt
    /// </summary>
    public interface IPropertyWriter
    {
        void WriteProperty(string name, string value);
        void WriteProperty(string name, bool value);
        void WriteProperty(string name, long value);
        void WriteProperty(string name, int value);
        void WriteProperty(string name, short value);
        void WriteProperty(string name, byte value);
        void WriteProperty(string name, float value);
        void WriteProperty(string name, double value);
        void WriteProperty(string name, decimal value);
        /// <summary>
        /// Takes the value as object, so any enum type can be passed without a generic parameter.
        /// </summary>
        void WritePropertyEnum(string name, object value);
        void WritePropertyObject(string name, IXmlSerializable value);
        void WritePropertyRaw(string name, string xml);
    }
}
