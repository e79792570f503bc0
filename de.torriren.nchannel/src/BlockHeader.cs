/*
 * Keeps an eight-byte block header in one fixed buffer: byte 0 holds the block type, bytes 1 to 3
 * are not touched, and bytes 4 to 7 hold a 32-bit payload value. Read and Write copy the whole
 * buffer from or to a caller's array.
 */
using System;

namespace de.torriren.nchannel
{
  internal class BlockHeader
  {
    private const int PREAMBLE_OFFSET = 0;
    private const int PREAMBLE_LENGTH = 1;
    private const int RESERVED_OFFSET = 1;
    private const int RESERVED_LENGTH = 3;
    private const int PAYLOAD_OFFSET = 4;
    private const int PAYLOAD_LENGTH = 4;
    private const int COMPLETE_LENGTH = 8;

    private readonly byte[] buffer = new byte[COMPLETE_LENGTH];

    public byte[] Buffer { get { return buffer; } }

    public static int HeaderSize { get { return COMPLETE_LENGTH; } }

    public BlockType Type
    {
      get { return (BlockType)buffer[PREAMBLE_OFFSET]; }
      set { buffer[PREAMBLE_OFFSET] = (byte)value; }
    }

    public int Payload
    {
      // BitConverter uses this machine's byte order, so on a little-endian machine a payload of 1
      // is stored as bytes 01 00 00 00.
      get { return BitConverter.ToInt32(buffer, PAYLOAD_OFFSET); }
      set
      {
        var bs = BitConverter.GetBytes(value);
        Array.Copy(bs, 0, buffer, PAYLOAD_OFFSET, bs.Length);
      }
    }

    public void Read(byte[] source, int index)
    {
      // The source array needs at least eight bytes from index onward, or Array.Copy throws.
      Array.Copy(source, index, buffer, 0, buffer.Length);
    }

    public void Write(byte[] target, int index)
    {
      Array.Copy(buffer, 0, target, index, buffer.Length);
    }
  }
}
