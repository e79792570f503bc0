/*
 * Provides three Emgu CV image nodes: a forward discrete cosine transform, a per-pixel logarithm
 * and a Sobel derivative filter. Each node's static constructor calls ImageConverter.Initialize,
 * so the image converters are registered before the node is used. In Work, each node reads its
 * input image, sends a not-set token downstream when the input is missing, and otherwise asks
 * ImageTypeHelper.CreateImage for an output image built from the input. It then calls the native
 * OpenCV function through the image pointers and forwards the result with the incoming state,
 * stream and index.
 */
using System;
using System.Linq;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;

using SoltaNor.Core;
using SoltaNor.Model;
using SoltaNor.Ext.Visual;

namespace SoltaNor.Lib.OpenCV
{
    [NodeInfo("cvDCT", "OpenCV", "Führt eine diskrete Cosinus-Transformation auf einem Bild aus.")]
    public class NcvDCT : StreamNode
    {
        readonly InPort iP;
        readonly OutPort oP;

        static NcvDCT()
        {
            ImageConverter.Initialize();
        }

        public NcvDCT()
        {
            iP = new InPort(this, "img", typeof(Image<Gray, float>));
            oP = new OutPort(this, "cosSpec", typeof(Image<Gray, float>));
        }

        public override void Work(SoltaNor.Core.TokenSet ts)
        {
            // Any input state at or below NotSet ends processing before the value is read, and the
            // output is marked not set for the same stream position.
            if (ts.MinTokenState <= TokenState.NotSet)
            {
                oP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
                return;
            }
            Image<Gray, float> img = ts[iP].GetValue<Image<Gray, float>>(null);
            if (img == null)
            {
                oP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
                return;
            }

            // The output image comes from CreateImage given the input, and cvDCT then writes the
            // transform into it through its native pointer.
            IImage result = ImageTypeHelper.CreateImage(img);

            CvInvoke.cvDCT(img.Ptr, result.Ptr, CV_DCT_TYPE.CV_DXT_FORWARD);

            oP.UpdateToken(result, ts.MinTokenState, ts.StreamOfSet, ts.IndexOfSet);
        }
    }

    [NodeInfo("cvLog", "OpenCV", "Berechnet den Logarithmus jedes Pixels.")]
    public class NcvLog : StreamNode
    {
        readonly InPort iP;
        readonly OutPort oP;

        static NcvLog()
        {
            ImageConverter.Initialize();
        }

        public NcvLog()
        {
            // The port accepts the set of types in ImageTypeHelper.floatingTypes, and the output
            // port is created from iP, so its type follows the input port.
            this.iP = new InPort(this, "img", ImageTypeHelper.floatingTypes);
            this.oP = new OutPort(this, "result", iP);
        }

        public override void Work(TokenSet ts)
        {
            // Only this single token is inspected, and its own state, stream and index are used
            // instead of the set-wide values that NcvDCT uses.
            Token tIn = ts[iP];
            IImage img = tIn.GetValue<IImage>(null);
            if (img == null)
            {
                oP.UpdateTokenNotSet(tIn.Stream, tIn.Index);
                return;
            }
            IImage img2 = ImageTypeHelper.CreateImage(img);

            CvInvoke.cvLog(img.Ptr, img2.Ptr);

            oP.UpdateToken(img2, tIn.State, tIn.Stream, tIn.Index);

        }
    }

    [NodeInfo("cvSobel", "OpenCV", "Wendet den Sobel-Filter auf ein Bild an.")]
    public class NcvSobel : VisualNode
    {
        /// <summary>
        /// Defaults used both to seed the parameter ports and as fallbacks when a parameter token
        /// has no value.
        /// </summary>
        private const int X_ORDER_DEF = 1;
        private const int Y_ORDER_DEF = 1;
        private const int APERTURE_SIZE_DEF = 1;
        readonly InPort iP;
        readonly InPort xOrderIP;
        readonly InPort yOrderIP;
        readonly InPort apertureSzIP;
        readonly OutPort oP;

        static NcvSobel()
        {
            ImageConverter.Initialize();
        }

        public NcvSobel():base(true,false)
        {
            this.iP = new InPort(this, "img", ImageTypeHelper.floatTypes);
            this.xOrderIP = new InPort(this, "xOrder", typeof(int));
            this.yOrderIP = new InPort(this, "yOrder", typeof(int));
            this.apertureSzIP = new InPort(this, "apertureSize", typeof(int));
            this.oP = new OutPort(this, "result", iP);

            // InPortPersistenceExt is attached to this node, which has parameter ports as well as
            // the image port.
            this.AttachExtension(new InPortPersistenceExt());
        }

        /// <summary>
        /// Puts the default order and aperture values onto the three parameter ports, so that Work
        /// finds values even if nothing is connected.
        /// </summary>
        public override void OnInitPortDefaults()
        {
            base.OnInitPortDefaults();
            xOrderIP.UpdateToken(new Token(X_ORDER_DEF));
            yOrderIP.UpdateToken(new Token(Y_ORDER_DEF));
            apertureSzIP.UpdateToken(new Token(APERTURE_SIZE_DEF));
        }

        protected override void InitVisualization(NodeVisualization nVis)
        {
            base.InitVisualization(nVis);
            // Stacks the three parameter ports on the left side at slots 0, 1 and 2.
            xOrderIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 0));
            yOrderIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 1));
            apertureSzIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 2));
        }

        public override void Work(TokenSet ts)
        {
            
            // The minimum state covers the parameter ports too, so a lower-state parameter also
            // lowers the state of the output.
            TokenState state = ts.MinTokenState;
            Token tupImgIn = ts[iP];
            IImage img = tupImgIn.GetValue<IImage>(null);
            // Each parameter falls back to its constant default when the token gives no value.
            int xOrder = ts[xOrderIP].GetValue(X_ORDER_DEF);
            int yOrder = ts[yOrderIP].GetValue(Y_ORDER_DEF);
            int apertureSize = ts[apertureSzIP].GetValue(APERTURE_SIZE_DEF);

            // Unlike NcvDCT, only exactly NotSet is tested here; a missing image is treated the
            // same way.
            if (state == TokenState.NotSet || img == null)
            {
                oP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
                return;
            }

            IImage imgOut = ImageTypeHelper.CreateImage(img);

            // The orders and aperture size go unchanged to cvSobel, and with the defaults this
            // computes the first derivative in both x and y.
            CvInvoke.cvSobel(img.Ptr, imgOut.Ptr, xOrder, yOrder, apertureSize);

            oP.UpdateToken(imgOut, state, ts.StreamOfSet, ts.IndexOfSet);
        }
    }
}
