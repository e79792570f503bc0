/*
 * Event arguments holding a received byte array, assigned once by the constructor and only read
 * afterwards.
 */
using System;

namespace de.torriren.nchannel {
  public class DataReceptionEventArgs : EventArgs {

    private byte[] data;
    public byte[] Data
    {
      get { return data; }
      private set { data = value; }
    }

    public DataReceptionEventArgs(byte[] data) {
      Data = data;
    }
  }
}
