/*
 * Converts objects to bytes and back with a single shared BinaryFormatter. Encode rejects null and
 * rejects objects whose type, or whose innermost array element type, lacks the Serializable
 * attribute. It wraps serialization errors in CodecException. Decode reads a whole byte array back
 * into an object and wraps SerializationException the same way.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;

namespace de.torriren.nchannel.codecs
{
    public class SerializableObjectCodec : IObjectCodec
    {
        private readonly BinaryFormatter formatter = new BinaryFormatter();

        #region IObjectCodec Members

        public byte[] Encode(object value)
        {
            if (value == null) throw new ArgumentNullException("value");
            if (!IsSerializable(value.GetType()))
            {
                throw new ArgumentException("The type of the given object is not marked as serializable.");
            }

            using (MemoryStream ms = new MemoryStream())
            {
                try
                {
                    formatter.Serialize(ms, value);
                }
                catch (SerializationException ex)
                {
                    throw new CodecException("The serialization failed.", ex);
                }
                // ToArray copies the written bytes, so the result stays valid after the stream is
                // disposed.
                ms.Flush();
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Recurses through element types, so Foo[][] is checked as Foo. Attributes are read
        /// without inheritance, so a derived type must carry Serializable itself.
        /// </summary>
        private bool IsSerializable(Type type)
        {
            if (type.IsArray)
                return IsSerializable(type.GetElementType());
            else
                return type.GetCustomAttributes(typeof(SerializableAttribute), false).Length > 0;
        }

        /// <summary>
        /// Only SerializationException is wrapped, and any other exception from the stream or
        /// formatter passes out unchanged.
        /// </summary>
        public object Decode(byte[] data)
        {
            using (MemoryStream ms = new MemoryStream(data))
            {
                try
                {
                    return formatter.Deserialize(ms);
                }
                catch (SerializationException ex)
                {
                    throw new CodecException("The deserialization failed.", ex);
                }
            }
        }

        #endregion
    }
}
