/*
 * Multiplies two images pixel by pixel with a scale factor, or only scales one image when the
 * other is missing. Both image inputs and the output belong to one data-type group, which is also
 * attached as an extension, so they share a single image type. Work hands the token set to Calc,
 * which picks the case and the resulting token state. Work then sends the result with the set's
 * stream and index.
 */
using System.Drawing;
using System.Linq;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using Emgu.CV;
using Emgu.CV.Structure;

namespace SoltaNor.Lib.OpenCV
{
    [NodeInfo("cvMul", "OpenCV", "Berechnet das Produkt je Pixel.")]
    public class NcvMul : VisualNode
    {
        static NcvMul()
        {
            ImageConverter.Initialize();
        }

        // ===== Felder =====
        private readonly InPort
            img1IP, 
            img2IP,
            scaleIP;
        private readonly OutPort
            oP;
        private readonly InPortDataTypeGroup
            dtg;
        // =====

        public NcvMul()
            : base(true, false)
        {
            dtg = new InPortDataTypeGroup(ImageTypeHelper.allTypes);
            img1IP = new InPort(this, "img1", dtg);
            img2IP = new InPort(this, "img2", dtg);
            scaleIP = new InPort(this, "scale", typeof (double));
            oP = new OutPort(this, "result", dtg);

            // Erweiterungen
            AttachExtension(new InPortPersistenceExt());
            AttachExtension(dtg);
        }
        
        public override void OnInitPortDefaults()
        {
            base.OnInitPortDefaults();
            // With the default scale of 1.0, a lone image passes through unchanged and two images
            // are multiplied without extra scaling.
            scaleIP.UpdateToken(new Token(1.0));
        }

        protected override void InitVisualization(NodeVisualization nVis)
        {
            base.InitVisualization(nVis);
            scaleIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 0));
        }

        public override void Work(TokenSet ts)
        {
            TokenState minTS;
            IImage ret = Calc(ts, out minTS);
            oP.UpdateToken(ret, minTS, ts.StreamOfSet, ts.IndexOfSet);
        }        

        // ===== Funktionen =====

        private IImage Calc(TokenSet ts, out TokenState minTS)
        {
            Token tok1 = ts[img1IP];
            Token tok2 = ts[img2IP];
            Token tok3 = ts[scaleIP];
            IImage img1 = tok1.GetValue<IImage>();
            IImage img2 = tok2.GetValue<IImage>();
            double scale = tok3.GetValue<double>(1.0);

            if (img1 != null && img2 != null)
            {
                // In the two-image case the state comes from the two image tokens alone; the scale
                // token's state is not included.
                minTS = Token.MinOfAll(tok1.State, tok2.State);
                // The output buffer is created from img1, so it follows img1 rather than img2.
                IImage ret = ImageTypeHelper.CreateImage(img1);
                // Each result pixel is img1 × img2 × scale, e.g. pixels 10 and 3 with scale 0.5
                // give 15.
                CvInvoke.cvMul(img1.Ptr, img2.Ptr, ret.Ptr, scale);
                return ret;
            }
            if (img1 != null)
            {
                if (scale != 1.0)
                {
                    minTS = Token.Min(tok1.State, tok3.State);
                    IImage ret = ImageTypeHelper.CreateImage(img1);
                    CvInvoke.cvConvertScale(img1.Ptr, ret.Ptr, scale, 0.0);
                    return ret;
                }
                else
                {
                    // The scale plays no part here, so only the image token's state counts.
                    minTS = tok1.State;
                    // The input image object itself is returned, not a copy, so the output token
                    // refers to the same image as the input.
                    return img1;
                }
            }
            if (img2 != null)
            {
                if (scale != 1.0)
                {
                    minTS = Token.Min(tok2.State, tok3.State);
                    IImage ret = ImageTypeHelper.CreateImage(img2);
                    CvInvoke.cvConvertScale(img2.Ptr, ret.Ptr, scale, 0.0);
                    return ret;
                }
                else
                {
                    minTS = tok2.State;
                    return img2;
                }
            }
            // With neither image present the output is unset and carries no value.
            minTS = TokenState.NotSet;
            return null;
        }
        // =====
    }
}
