using System;

namespace de.torriren.nchannel.codecs
{
    /// <summary>
    /// A codec for transmitting unformated byte arrays over a channel.
    /// </summary>
    /// <remarks>
    ///    <table class="channelContent">
    ///        <tbody>
    ///            <tr>
    ///                <th>Expected content type</th>
    ///                <td><c>byte[]</c></td>
    ///            </tr>
    ///            <tr>
    ///                <th>Required framing</th>
    ///                <td>arbitrary</td>
    ///            </tr>            
    ///            <tr>
    ///                <th>Codec acronym</th>
    ///                <td>RD</td>
    ///            </tr>
    ///            <tr>
    ///                <th>Thread safety</th>
    ///                <td>Multiple threads can use an instance of this class concurrently.</td>
    ///            </tr>
    ///        </tbody>
    ///    </table>
    /// </remarks>
    public class RawDataCodec : IObjectCodec
    {
        #region IObjectCodec Members

        /// <summary>
        /// Returns the byte array unchanged.
        /// </summary>
        /// <param name="value">A byte array.</param>
        /// <returns>The input byte array.</returns>
        /// <exception cref="System.ArgumentException">
        ///    Thrown if the specified object was no byte array.
        /// </exception>
        public byte[] Encode(object value)
        {
            // A null value fails this type test, so null is rejected with the same
            // ArgumentException.
            if (!(value is byte[])) throw new ArgumentException("Byte array expected.", "value");
            // The caller's array itself is returned, not a copy, so later changes to it by the
            // caller are visible to whoever consumes the encoded data.
            return (byte[])value;
        }

        /// <summary>
        /// Returns the byte array unchanged.
        /// </summary>
        /// <param name="data">A byte array.</param>
        /// <returns>The input byte array.</returns>
        public object Decode(byte[] data)
        {
            // No copying or validation; a null input is returned as null.
            return data;
        }

        #endregion
    }
}
