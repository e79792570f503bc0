/*
 * Loads the image file named by the incoming FileInfo and publishes it as ARGB, RGB and gray
 * images plus its width and height. Work first releases the bitmap, thumbnail and image left from
 * the previous run. It then decodes ".raw" files through RAWReaderForm and other files through
 * Image.FromFile. A decoded bitmap feeds a 64×64 thumbnail, which PaintCustomArea draws under
 * thumbLock, and an ARGB image from which the other outputs are derived. OnStore and OnRestore
 * keep the file path, and restoring pushes it back into the file input.
 */
using System.Drawing;
using System.IO;

using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Persistence;
using SoltaNor.Types.Imaging;

namespace SoltaNor.Lib.Imaging.IO
{
    [ResourceNodeInfo("Imaging_IO")]
    public class NFileSource : VisualNode
    {
        /// <summary>
        /// Side length in pixels of the square custom area and of the thumbnail drawn into it.
        /// </summary>
        private const int CLIENT_SIZE = 64;

        private readonly InPort fileIP;
        private readonly OutPort argbOP;
        private readonly OutPort rgbOP;
        private readonly OutPort gOP;
        private readonly OutPort widthOP;
        private readonly OutPort heightOP;

        private FileInfo file;
        private Bitmap bitmap;
        private Image thumb;
        /// <summary>
        /// Guards thumb, which Work disposes and replaces while PaintCustomArea may be drawing it.
        /// </summary>
        private readonly object thumbLock = new object();

        /// <summary>
        /// ARGB image of the current bitmap; the RGB and gray outputs read its channel matrices.
        /// </summary>
        private ARGBImage data;
        private int bitmapWidth;
        private int bitmapHeight;

        public NFileSource()
            : base(true, false)
        {
            fileIP = new InPort(this, "file", typeof(FileInfo));
            argbOP = new OutPort(this, "ARGB", typeof(ARGBImage));
            rgbOP = new OutPort(this, "RGB", typeof(RGBImage));
            gOP = new OutPort(this, "Gray", typeof(Types.Base.Matrix<byte>));
            widthOP = new OutPort(this, "width", typeof(int));
            heightOP = new OutPort(this, "height", typeof(int));
        }

        protected override void InitVisualization(NodeVisualization nVis)
        {
            nVis.ClientWidth = CLIENT_SIZE;
            nVis.ClientHeight = CLIENT_SIZE;

            fileIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 0));
            argbOP.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 0));
            rgbOP.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 1));
            gOP.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 2));
            widthOP.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 3));
            heightOP.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 4));
        }

        public override void Work(TokenSet ts)
        {
            // Every output token of this run carries the lowest state found in the input set.
            TokenState state = ts.MinTokenState;

            // The previous run's resources are released first, so a failed or missing load does
            // not leave an old thumbnail showing.
            if (bitmap != null)
            {
                bitmap.Dispose();
                bitmap = null;

                bitmapWidth = 0;
                bitmapHeight = 0;

                lock (thumbLock)
                {
                    if (thumb != null)
                    {
                        thumb.Dispose();
                    }
                    thumb = null;
                }

                data = null;
            }

            Token t = ts[fileIP];
            // When the file token is NotSet, only the cleanup above happens: the output ports are
            // not updated and file keeps the last path, which OnStore still writes.
            if (t.State != TokenState.NotSet)
            {
                file = t.GetValue<FileInfo>(null);
                if (file != null)
                {
                    // The comparison ignores case, so "photo.RAW" also goes to the RAW reader.
                    if (file.Extension.Equals(".raw", System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        bitmap = RAWReaderForm.ReadRAWFile(file.FullName);
                    }
                    else
                    {
                        try
                        {
                            bitmap = (Bitmap)Image.FromFile(file.FullName);
                        }
                        catch (System.Exception ex)
                        {
                            // A failed decode leaves bitmap null, so the else branch below marks
                            // every output NotSet; the warning is traced only when the node sits
                            // in a graph that has a runtime.
                            if (Graph != null && Graph.Runtime != null)
                            {
                                TraceWarning(426, Properties.Resources.NFileSource_ImageLoadError, ex);
                            }
                        }
                    }
                }

                if (bitmap != null)
                {
                    bitmapWidth = bitmap.Width;
                    bitmapHeight = bitmap.Height;

                    // The thumbnail is built only while the node has a visualization; without one,
                    // thumb stays null.
                    if (NodeVisualization != null)
                    {
                        thumb = bitmap.GetThumbnailImage(CLIENT_SIZE, CLIENT_SIZE, ThumbnailImageAbort, System.IntPtr.Zero);
                    }

                    // The ARGB image is built once. The RGB and Gray (Rec. 601 luma) outputs take
                    // their data from its members instead of converting the bitmap again.
                    data = new ARGBImage(bitmap);

                    argbOP.UpdateToken(data, state);
                    rgbOP.UpdateToken(new RGBImage(data.R, data.G, data.B), state);
                    // Adding 0.5 before the cast rounds to the nearest byte, e.g. R=200, G=100,
                    // B=50 gives 59.8 + 58.7 + 5.7 + 0.5 = 124.7, stored as 124.
                    gOP.UpdateToken(new Types.Base.Matrix<byte>(bitmapWidth, bitmapHeight, (x, y) => (byte)(0.299f * data.R[x, y] + 0.587f * data.G[x, y] + 0.114f * data.B[x, y] + 0.5f)), state);
                    widthOP.UpdateToken(bitmapWidth, state);
                    heightOP.UpdateToken(bitmapHeight, state);
                }
                else
                {
                    argbOP.UpdateTokenNotSet();
                    rgbOP.UpdateTokenNotSet();
                    gOP.UpdateTokenNotSet();
                    widthOP.UpdateTokenNotSet();
                    heightOP.UpdateTokenNotSet();
                }
            }

            SafeRepaintCustomArea();
        }

        /// <summary>
        /// Callback passed to GetThumbnailImage; returning false never asks it to abort.
        /// </summary>
        private static bool ThumbnailImageAbort()
        {
            return false;
        }

        protected override void PaintCustomArea(Graphics g, RectangleF area, IPaintProperties pp)
        {
            lock (thumbLock)
            {
                if (thumb != null)
                {
                    g.DrawImage(thumb, area);
                }
                else
                {
                    // With no thumbnail, the area shows a red cross drawn from corner to corner.
                    Pen redPen = new Pen(Color.Red, 1);
                    g.DrawLine(redPen, area.Left, area.Top, area.Right, area.Bottom);
                    g.DrawLine(redPen, area.Right, area.Top, area.Left, area.Bottom);
                    redPen.Dispose();
                }
            }
        }

#region IPersistable Members

        public override void OnStore(IPropertyWriter pw)
        {
            base.OnStore(pw);

            if (file != null)
            {
                pw.WriteProperty("file", file.FullName);
            }
        }

        public override void OnRestore(IPropertyReader pr)
        {
            base.OnRestore(pr);

            string fName = pr.ReadPropertyAsString("file", null);
            if (fName != null)
            {
                // The stored path is fed into the file input as a token, so the next Work loads
                // it; building the FileInfo does not check that the file exists.
                fileIP.UpdateToken(new Token(new FileInfo(fName)));
            }
        }

#endregion
    }
}
