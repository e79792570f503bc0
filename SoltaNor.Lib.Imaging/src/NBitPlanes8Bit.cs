/*
 * Splits an 8-bit image into its eight bit planes. Each plane is a byte matrix of the same size,
 * where a pixel is 255 if that bit is set in the source pixel and 0 if it is not. Work builds all
 * eight planes in one parallel pass over the columns. It then publishes each plane on its own
 * output port with the source token's state, stream and index. When the source token is not set or
 * holds no matrix, every output is marked not set.
 */
using System;
using System.Threading.Tasks;

using SoltaNor.Core;
using SoltaNor.Ext.Visual;

using SoltaNor.Types.Base;

namespace SoltaNor.Lib.Imaging
{
    [ResourceNodeInfo("Imaging")]
    public class NBitPlanes8Bit : VisualNode
    {
        private readonly InPort bitmapIP;
        private readonly OutPort[] planesOP;

        public NBitPlanes8Bit()
            : base(true, false)
        {
            bitmapIP = new InPort(this, "source", typeof(Matrix<byte>));

            // Output port i carries bit i, so plane0 is the least significant bit and plane7 the
            // most significant.
            planesOP = new OutPort[8];
            for (int i = 0; i < planesOP.Length; i++)
                planesOP[i] = new OutPort(this, "plane" + i, typeof(Matrix<byte>));
        }

        protected override void InitVisualization(NodeVisualization nVis)
        {
            for (int i = 0; i < planesOP.Length; i++)
                planesOP[i].AttachExtension(new PortVisualization(PortOrientation.RIGHT, i));
        }

        public override void Work(TokenSet ts)
        {
            Token bitmapToken = ts[bitmapIP];
            Matrix<byte> bitmapM = bitmapToken.GetValue<Matrix<byte>>();

            Matrix<byte>[] results = new Matrix<byte>[8];

            if (bitmapToken.State > TokenState.NotSet && bitmapM != null)
            {
                int w = bitmapM.Width;
                int h = bitmapM.Height;

                for (int i = 0; i < results.Length; i++)
                    results[i] = new Matrix<byte>(w, h);

                // Each parallel iteration handles one column x and writes only that column in
                // every result matrix, so no two iterations write the same cell.
                Parallel.For(0, w, delegate(int x)
                {
                    for (int y = 0; y < h; y++)
                    {
                        byte s = bitmapM[x, y];
                        // Example: s = 161 (bits 0, 5 and 7 set) gives 255 in planes 0, 5 and 7
                        // and 0 in the other five.
                        results[0][x, y] = (byte)((s & 1) * 255);
                        results[1][x, y] = (byte)(((s & 2) >> 1) * 255);
                        results[2][x, y] = (byte)(((s & 4) >> 2) * 255);
                        results[3][x, y] = (byte)(((s & 8) >> 3) * 255);
                        results[4][x, y] = (byte)(((s & 16) >> 4) * 255);
                        results[5][x, y] = (byte)(((s & 32) >> 5) * 255);
                        results[6][x, y] = (byte)(((s & 64) >> 6) * 255);
                        results[7][x, y] = (byte)(((s & 128) >> 7) * 255);
                    }
                });

                // Planes are published only after Parallel.For has returned, so every output
                // matrix is fully written.
                for (int i = 0; i < planesOP.Length; i++)
                    planesOP[i].UpdateToken(results[i], bitmapToken.State, bitmapToken.Stream, bitmapToken.Index);
            }
            else
                foreach (OutPort o in planesOP)
                    o.UpdateTokenNotSet(bitmapToken.Stream, bitmapToken.Index);
        }
    }
}
