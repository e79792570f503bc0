using System;
using SoltaNor.Persistence;
using SoltaNor.Core;
using System.Xml.Serialization;

namespace SoltaNor.Ext.Cockpit.Model
{
    /// <summary>
    /// Describes which kind of value a cockpit property has and how it can be accessed.
    /// </summary>
    /// <typeparam name="T">The value type of this property.</typeparam>
    public class CockpitProperty<T> : ICockpitPropertyContext
    {
        /// <summary>
        /// A property is a shared descriptor, typically held in a static field, while the value
        /// lives in CockpitPropertyInstance. A null read or write method means the property is not
        /// persisted. SortIndex orders the port placement.
        /// </summary>
        public CockpitProperty(
            string name, T defaultValue,
            CockpitPropertyReader<T> readMethod, CockpitPropertyWriter<T> writeMethod,
            int sortIndex)
        {
            // Name is used both as the port name and as the persistence key.
            this.Name = name;
            this.DefaultValue = defaultValue;
            this.ReadMethod = readMethod;
            this.WriteMethod = writeMethod;
            this.SortIndex = sortIndex;
        }

        /// <summary>
        /// The name of this field.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the default value of this field.
        /// </summary>
        public T DefaultValue { get; private set; }

        /// <summary>
        /// Gets the default value as an object.
        /// </summary>
        public object DefaultValueAsObject { get { return this.DefaultValue; } }

        /// <summary>
        /// Gets the method that is used when reading the value of this field.
        /// </summary>
        public CockpitPropertyReader<T> ReadMethod { get; private set; }

        /// <summary>
        /// Gets the method that is used when writing the value of this field.
        /// </summary>
        public CockpitPropertyWriter<T> WriteMethod { get; private set; }

        /// <summary>
        /// Gets the sort index.
        /// </summary>
        public Int32 SortIndex{ get; private set; }
    }

    /// <summary>
    /// Contains methods that are useful when reading and writing cockpit property instances.
    /// </summary>
    public static class CockpitPersistence
    {
        #region Boolean Support

        /// <summary>
        /// Writes a boolean.
        /// </summary>
        /// <param name="instance">The instance to be written.</param>
        /// <param name="pw">The writer to be used.</param>
        public static void WriteBoolean(CockpitPropertyInstance<bool> instance, IPropertyWriter pw)
        {
            // The key is the property name, so renaming a property loses values stored under the
            // old name.
            pw.WriteProperty(instance.Property.Name, instance.Value);
        }

        /// <summary>
        /// Restores a boolean from the given property reader.
        /// </summary>
        /// <param name="instance">The instance whose value is restored.</param>
        /// <param name="pr">The reader to be used.</param>
        public static void ReadBoolean(CockpitPropertyInstance<bool> instance, IPropertyReader pr)
        {
            CockpitProperty<bool> cp = instance.Property;
            // A missing key returns early: the value stays as it is and ValueChanged is not
            // raised.
            if (!pr.ContainsProperty(cp.Name))
                return;
            // DefaultValue is handed to the reader as the fallback. Assigning Value always raises
            // ValueChanged, even when the restored value equals the current one.
            instance.Value = pr.ReadPropertyAsBoolean(cp.Name, cp.DefaultValue);
        }

        #endregion

        #region Byte Support

        /// <summary>
        /// Writes a byte.
        /// </summary>
        /// <param name="instance">The instance to be written.</param>
        /// <param name="pw">The writer to be used.</param>
        public static void WriteByte(CockpitPropertyInstance<byte> instance, IPropertyWriter pw)
        {
            // Stored under the property name, like the other writers.
            pw.WriteProperty(instance.Property.Name, instance.Value);
        }

        /// <summary>
        /// Restores a byte from the given property reader.
        /// </summary>
        /// <param name="instance">The instance whose value is restored.</param>
        /// <param name="pr">The reader to be used.</param>
        public static void ReadByte(CockpitPropertyInstance<byte> instance, IPropertyReader pr)
        {
            CockpitProperty<byte> cp = instance.Property;
            // A missing entry leaves the current byte untouched and raises nothing.
            if (!pr.ContainsProperty(cp.Name))
                return;
            // Assigning Value raises ValueChanged, which pushes the value into the property port
            // of an attached node.
            instance.Value = pr.ReadPropertyAsByte(cp.Name, cp.DefaultValue);
        }

        #endregion

        #region Int16 Support

        /// <summary>
        /// Writes a short.
        /// </summary>
        /// <param name="instance">The instance to be written.</param>
        /// <param name="pw">The writer to be used.</param>
        public static void WriteInt16(CockpitPropertyInstance<short> instance, IPropertyWriter pw)
        {
            // Stored under the property name.
            pw.WriteProperty(instance.Property.Name, instance.Value);
        }

        /// <summary>
        /// Restores a short from the given property reader.
        /// </summary>
        /// <param name="instance">The instance whose value is restored.</param>
        /// <param name="pr">The reader to be used.</param>
        public static void ReadInt16(CockpitPropertyInstance<short> instance, IPropertyReader pr)
        {
            CockpitProperty<short> cp = instance.Property;
            // A missing entry leaves the current value untouched.
            if (!pr.ContainsProperty(cp.Name))
                return;
            // The default is passed as the fallback; assigning raises ValueChanged.
            instance.Value = pr.ReadPropertyAsInt16(cp.Name, cp.DefaultValue);
        }

        #endregion

        #region Int32 Support

        /// <summary>
        /// Writes an integer.
        /// </summary>
        /// <param name="instance">The instance to be written.</param>
        /// <param name="pw">The writer to be used.</param>
        public static void WriteInt32(CockpitPropertyInstance<int> instance, IPropertyWriter pw)
        {
            // Stored under the property name.
            pw.WriteProperty(instance.Property.Name, instance.Value);
        }

        /// <summary>
        /// Restores an integer from the given property reader.
        /// </summary>
        /// <param name="instance">The instance whose value is restored.</param>
        /// <param name="pr">The reader to be used.</param>
        public static void ReadInt32(CockpitPropertyInstance<int> instance, IPropertyReader pr)
        {
            CockpitProperty<int> cp = instance.Property;
            // A missing entry leaves the current value untouched.
            if (!pr.ContainsProperty(cp.Name))
                return;
            // The default is passed as the fallback; assigning raises ValueChanged.
            instance.Value = pr.ReadPropertyAsInt32(cp.Name, cp.DefaultValue);
        }

        #endregion

        #region Int64 Support

        /// <summary>
        /// Writes a long.
        /// </summary>
        /// <param name="instance">The instance to be written.</param>
        /// <param name="pw">The writer to be used.</param>
        public static void WriteInt64(CockpitPropertyInstance<long> instance, IPropertyWriter pw)
        {
            // Stored under the property name.
            pw.WriteProperty(instance.Property.Name, instance.Value);
        }

        /// <summary>
        /// Restores a long from the given property reader.
        /// </summary>
        /// <param name="instance">The instance whose value is restored.</param>
        /// <param name="pr">The reader to be used.</param>
        public static void ReadInt64(CockpitPropertyInstance<long> instance, IPropertyReader pr)
        {
            CockpitProperty<long> cp = instance.Property;
            // A missing entry leaves the current value untouched.
            if (!pr.ContainsProperty(cp.Name))
                return;
            // The default is passed as the fallback; assigning raises ValueChanged.
            instance.Value = pr.ReadPropertyAsInt64(cp.Name, cp.DefaultValue);
        }

        #endregion

        #region Single Support

        /// <summary>
        /// Writes a float.
        /// </summary>
        /// <param name="instance">The instance to be written.</param>
        /// <param name="pw">The writer to be used.</param>
        public static void WriteSingle(CockpitPropertyInstance<float> instance, IPropertyWriter pw)
        {
            // Stored under the property name.
            pw.WriteProperty(instance.Property.Name, instance.Value);
        }

        /// <summary>
        /// Restores a float from the given property reader.
        /// </summary>
        /// <param name="instance">The instance whose value is restored.</param>
        /// <param name="pr">The reader to be used.</param>
        public static void ReadSingle(CockpitPropertyInstance<float> instance, IPropertyReader pr)
        {
            CockpitProperty<float> cp = instance.Property;
            // A missing entry leaves the current value untouched.
            if (!pr.ContainsProperty(cp.Name))
                return;
            // The default is passed as the fallback; assigning raises ValueChanged.
            instance.Value = pr.ReadPropertyAsSingle(cp.Name, cp.DefaultValue);
        }

        #endregion

        #region Double Support

        /// <summary>
        /// Writes a double.
        /// </summary>
        /// <param name="instance">The instance to be written.</param>
        /// <param name="pw">The writer to be used.</param>
        public static void WriteDouble(CockpitPropertyInstance<double> instance, IPropertyWriter pw)
        {
            // Stored under the property name.
            pw.WriteProperty(instance.Property.Name, instance.Value);
        }

        /// <summary>
        /// Restores a double from the given property reader.
        /// </summary>
        /// <param name="instance">The instance whose value is restored.</param>
        /// <param name="pr">The reader to be used.</param>
        public static void ReadDouble(CockpitPropertyInstance<double> instance, IPropertyReader pr)
        {
            CockpitProperty<double> cp = instance.Property;
            // A missing entry leaves the current value untouched.
            if (!pr.ContainsProperty(cp.Name))
                return;
            // The default is passed as the fallback; assigning raises ValueChanged.
            instance.Value = pr.ReadPropertyAsDouble(cp.Name, cp.DefaultValue);
        }

        #endregion

        #region Decimal Support

        /// <summary>
        /// Writes a decimal.
        /// </summary>
        /// <param name="instance">The instance to be written.</param>
        /// <param name="pw">The writer to be used.</param>
        public static void WriteDecimal(CockpitPropertyInstance<decimal> instance, IPropertyWriter pw)
        {
            // Stored under the property name.
            pw.WriteProperty(instance.Property.Name, instance.Value);
        }

        /// <summary>
        /// Restores a decimal from the given property reader.
        /// </summary>
        /// <param name="instance">The instance whose value is restored.</param>
        /// <param name="pr">The reader to be used.</param>
        public static void ReadDecimal(CockpitPropertyInstance<decimal> instance, IPropertyReader pr)
        {
            CockpitProperty<decimal> cp = instance.Property;
            // A missing entry leaves the current value untouched.
            if (!pr.ContainsProperty(cp.Name))
                return;
            // The default is passed as the fallback; assigning raises ValueChanged.
            instance.Value = pr.ReadPropertyAsDecimal(cp.Name, cp.DefaultValue);
        }

        #endregion

        #region String Support

        /// <summary>
        /// Writes a string.
        /// </summary>
        /// <param name="instance">The instance to be written.</param>
        /// <param name="pw">The writer to be used.</param>
        public static void WriteString(CockpitPropertyInstance<string> instance, IPropertyWriter pw)
        {
            // Stored under the property name; the value may be null.
            pw.WriteProperty(instance.Property.Name, instance.Value);
        }

        /// <summary>
        /// Restores a string from the given property reader.
        /// </summary>
        /// <param name="instance">The instance whose value is restored.</param>
        /// <param name="pr">The reader to be used.</param>
        public static void ReadString(CockpitPropertyInstance<string> instance, IPropertyReader pr)
        {
            CockpitProperty<string> cp = instance.Property;
            // A missing entry leaves the current string untouched.
            if (!pr.ContainsProperty(cp.Name))
                return;
            // The default, which may itself be null, is passed as the fallback; assigning raises
            // ValueChanged.
            instance.Value = pr.ReadPropertyAsString(cp.Name, cp.DefaultValue);
        }

        #endregion

        #region Enum Support

        /// <summary>
        /// Writes an enum.
        /// </summary>
        /// <param name="instance">The instance to be written.</param>
        /// <param name="pw">The writer to be used.</param>
        public static void WriteEnum<T>(CockpitPropertyInstance<T> instance, IPropertyWriter pw)
        {
            // T is not constrained to an enum here, so the caller must pair these methods only
            // with enum-typed properties.
            pw.WritePropertyEnum(instance.Property.Name, instance.Value);
        }

        /// <summary>
        /// Restores an enum from the given property reader.
        /// </summary>
        /// <param name="instance">The instance whose value is restored.</param>
        /// <param name="pr">The reader to be used.</param>
        public static void ReadEnum<T>(CockpitPropertyInstance<T> instance, IPropertyReader pr)
        {
            CockpitProperty<T> cp = instance.Property;
            // A missing entry leaves the current value untouched.
            if (!pr.ContainsProperty(cp.Name))
                return;
            // The default is passed as the fallback; assigning raises ValueChanged.
            instance.Value = pr.ReadPropertyAsEnum<T>(cp.Name, cp.DefaultValue);
        }

        #endregion

        #region IXmlSerializable Support

        /// <summary>
        /// Writes an object.
        /// </summary>
        /// <param name="instance">The instance to be written.</param>
        /// <param name="pw">The writer to be used.</param>
        public static void WriteObject<T>(CockpitPropertyInstance<T> instance, IPropertyWriter pw) where T : IXmlSerializable
        {
            // Uses the object writer, which is why T must implement IXmlSerializable.
            pw.WritePropertyObject(instance.Property.Name, instance.Value);
        }

        /// <summary>
        /// Restores an object from the given property reader.
        /// </summary>
        /// <param name="instance">The instance whose value is restored.</param>
        /// <param name="pr">The reader to be used.</param>
        public static void ReadObject<T>(CockpitPropertyInstance<T> instance, IPropertyReader pr) where T : IXmlSerializable
        {
            CockpitProperty<T> cp = instance.Property;
            // A missing entry returns before the reader is called.
            if (!pr.ContainsProperty(cp.Name))
                return;
            IXmlSerializable value = (IXmlSerializable)Activator.CreateInstance(typeof(T), true);
            pr.ReadPropertyAsObject(cp.Name, value);
            instance.Value = (T)value;
        }

        #endregion
    }
}
