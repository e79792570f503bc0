/*
 * Turns a byte array on the "data" port into an RGBImage on the "bmp" port by having GDI+ decode
 * it. When the input holds no array, a not-set token with the input's stream and index is emitted
 * instead.
 */
using System;
using System.Linq;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using SoltaNor.Types.Imaging;

namespace SoltaNor.Lib.Imaging.Compression
{
    /// <summary>
    /// Node that decodes compressed image data into an RGB image
    /// </summary>
    [ResourceNodeInfo("Imaging_Compression")]
    public class NJpegDecoder : VisualNode
    {
        private readonly InPort ipData;
        private readonly OutPort opBmp;

        public NJpegDecoder()
            : base(true, false)
        {
            ipData = new InPort(this, "data", typeof(byte[]));
            opBmp = new OutPort(this, "bmp", typeof(RGBImage));

            AttachExtension(new InPortPersistenceExt());
        }

        public override void Work(TokenSet ts)
        {
            Token dt = ts[ipData];
            byte[] data = dt.GetValue<byte[]>(null);
            if (data != null)
            {
                MemoryStream ms = new MemoryStream(data);
                // Image.FromStream picks the decoder from the data itself, so any format GDI+ can
                // read is accepted, not only JPEG.
                Bitmap img = (Bitmap)Bitmap.FromStream(ms);
                // The output keeps the input token's state, stream and index, so downstream nodes
                // see it as the same item.
                opBmp.UpdateToken(new RGBImage(img), dt.State, dt.Stream, dt.Index);            
            }
            else
                opBmp.UpdateTokenNotSet(dt.Stream, dt.Index);
        }
    }
}
