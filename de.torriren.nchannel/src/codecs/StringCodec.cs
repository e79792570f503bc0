/*
 * Encodes strings as UTF-8 bytes and decodes bytes back into strings. A null or non-string value
 * passed to Encode and a null array passed to Decode throw argument exceptions. Any failure while
 * decoding is wrapped in CodecException.
 */
using System;
using System.Text;

namespace de.torriren.nchannel.codecs
{
    public class StringCodec : IObjectCodec
    {
        #region IObjectCodec Members

        public byte[] Encode(object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            if (!(value is String))
            {
                throw new ArgumentException("A string object is expected.", "value");
            }
            return Encoding.UTF8.GetBytes((String)value);
        }

        public object Decode(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            try
            {
                // Encoding.UTF8 replaces invalid byte sequences with U+FFFD and does not throw for
                // them.
                return Encoding.UTF8.GetString(data);
            }
            catch (Exception ex)
            {
                throw new CodecException("Error while decoding UTF-8 string.", ex);
            }
        }

        #endregion
    }
}
