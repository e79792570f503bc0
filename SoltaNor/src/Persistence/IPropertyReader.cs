using System;
using System.Xml.Serialization;

namespace SoltaNor.Persistence
{
    /// <summary>
    /// Schnittstelle für Leseanfragen auf ein Persistenzobjekt
    /// </summary>
    public interface IPropertyReader
    {
        /// <summary>
        /// Existenz einer Eigenschaft anfragen
        /// </summary>
        /// <param name="name">Name der Eigenschaft</param>
        /// <returns>True falls die Eigenschaft existiert, ansonsten false.</returns>
        bool ContainsProperty(string name);
        /// <summary>
        /// Each typed read returns def when the property is absent.
        /// </summary>
        string ReadPropertyAsString(string name, string def);
        bool ReadPropertyAsBoolean(string name, bool def);
        byte ReadPropertyAsByte(string name, byte def);
        short ReadPropertyAsInt16(string name, short def);
        int ReadPropertyAsInt32(string name, int def);
        long ReadPropertyAsInt64(string name, long def);
        float ReadPropertyAsSingle(string name, float def);
        double ReadPropertyAsDouble(string name, double def);
        decimal ReadPropertyAsDecimal(string name, decimal def);
        /// <summary>
        /// enumType is needed because the default value alone cannot fix the type to parse into
        /// when def is null.
        /// </summary>
        Enum ReadPropertyAsEnum(string name, Enum def, Type enumType);
        T ReadPropertyAsEnum<T>(string name, T def);
        /// <summary>
        /// Fills an instance the caller has already created instead of returning a new one.
        /// </summary>
        void ReadPropertyAsObject(string name, IXmlSerializable value);
        /// <summary>
        /// Returns the stored XML unparsed; it pairs with WritePropertyRaw.
        /// </summary>
        string ReadPropertyRaw(string name, string def);
    }
}
