/*
 * Encodes message objects to bytes and decodes them back; ClientChannel passes one to its base.
 */
namespace de.torriren.nchannel
{
	public interface IObjectCodec
    {
		byte[] Encode(object value);

		object Decode(byte[] data);
	}
}
