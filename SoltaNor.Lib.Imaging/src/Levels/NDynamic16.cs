/*
 * Linearly stretches the gray values of a 16-bit image from an input range to an output range and
 * clamps the results to 0..65535. Work first copies the six optional setting ports into fields
 * through GrabInput. It then passes the source port to ImageFilterHelper.Process, which was given
 * CalculateMatrix as its 16-bit filter, and publishes the returned token on the output port.
 * CalculateMatrix reads only those fields, so GrabInput must run before each Process call. When
 * autoMin or autoMax is set, that bound is taken from the image itself instead of from its port.
 */
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Lib.Imaging.Filter;
using SoltaNor.Types.Base;
using System;
using System.Diagnostics;
using ImageType = SoltaNor.Types.Base.Matrix<ushort>;

namespace SoltaNor.Lib.Imaging.Levels
{
    /// <summary>
    /// Filter to process dynamic 16-bit images.
    /// </summary>
    [ResourceNodeInfo("Imaging_Levels")]
    public class NDynamic16 : VisualNode
    {
        #region Ports

        /// <summary>
        /// IP_Source_Image setter port.
        /// </summary>
        readonly InPort srcIP;
        /// <summary>
        /// OP_Result_Image setter port.
        /// </summary>
        readonly OutPort resOP;
        /// <summary>
        /// IP_OfA setter port.
        /// </summary>
        readonly InPort autoMinIP;
        /// <summary>
        /// IP_OfA setter port.
        /// </summary>
        readonly InPort autoMaxIP;
        /// <summary>
        /// IP_OfMin setter port.
        /// </summary>
        readonly InPort inMinIP;
        /// <summary>
        /// IP_OfMax setter port.
        /// </summary>
        readonly InPort inMaxIP;
        /// <summary>
        /// IP_OtMin setter port.
        /// </summary>
        readonly InPort outMinIP;
        /// <summary>
        /// IP_OtMax setter port.
        /// </summary>
        readonly InPort outMaxIP;

        #endregion

        #region Defaults

        /// <summary>
        /// These constants seed the setting ports and are passed as defaults in GrabInput. With
        /// both auto flags on, the input bounds come from the image and the full 0..65535 output
        /// range is used.
        /// </summary>
        private const bool AUTO_MIN_DEF = true;
        private const bool AUTO_MAX_DEF = true;
        private const ushort IN_MIN_DEF = ushort.MinValue;
        private const ushort IN_MAX_DEF = ushort.MaxValue;
        private const ushort OUT_MIN_DEF = ushort.MinValue;
        private const ushort OUT_MAX_DEF = ushort.MaxValue;

        private bool autoMin = AUTO_MIN_DEF;
        private bool autoMax = AUTO_MAX_DEF;
        /// <summary>
        /// inMin and outMin have no initializer and start at 0, the same value as their MinValue
        /// defaults. GrabInput overwrites all six fields before every filter run.
        /// </summary>
        private ushort inMin;
        private ushort inMax = IN_MAX_DEF;
        private ushort outMin;
        private ushort outMax = OUT_MAX_DEF;

        #endregion

        private readonly ImageFilterHelper filterHelper;

        /// <summary>
        /// Constructor.
        /// </summary>
        public NDynamic16()
            : base(true, false)
        {
            // CalculateMatrix is registered as the 16-bit filter, and Process calls it with the
            // source matrix.
            filterHelper = new ImageFilterHelper
            {
                Filter16Bit = CalculateMatrix
            };

            // Create Ports
            srcIP = new InPort(this, "input", filterHelper.SupportedTypes);
            resOP = new OutPort(this, "output", srcIP);
            // Settings
            autoMinIP = new InPort(this, "autoMin", typeof(bool)) { IsMandatory = false };
            autoMaxIP = new InPort(this, "autoMax", typeof(bool)) { IsMandatory = false };

            inMinIP = new InPort(this, "inMin", typeof(ushort)) { IsMandatory = false };
            inMaxIP = new InPort(this, "inMax", typeof(ushort)) { IsMandatory = false };

            outMinIP = new InPort(this, "outMin", typeof(ushort)) { IsMandatory = false };
            outMaxIP = new InPort(this, "outMax", typeof(ushort)) { IsMandatory = false };

            AttachExtension(new InPortPersistenceExt());
        }

        /// <summary>
        /// init port defaults
        /// </summary>
        public override void OnInitPortDefaults()
        {
            base.OnInitPortDefaults();

            // Each setting port gets a token holding its default, so a new node starts with
            // automatic bounds and the full output range.
            autoMinIP.UpdateToken(new Token(AUTO_MIN_DEF));
            autoMaxIP.UpdateToken(new Token(AUTO_MAX_DEF));

            inMinIP.UpdateToken(new Token((object)IN_MIN_DEF));
            inMaxIP.UpdateToken(new Token(IN_MAX_DEF));

            outMinIP.UpdateToken(new Token((object)OUT_MIN_DEF));
            outMaxIP.UpdateToken(new Token(OUT_MAX_DEF));
        }

        /// <summary>
        /// Init port visulaizations.
        /// </summary>
        protected override void InitVisualization(NodeVisualization nVis)
        {
            // The settings ports are stacked on the left edge in slots 1 to 6, in the same order
            // in which GrabInput reads them.
            autoMinIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 1));
            autoMaxIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 2));
            inMinIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 3));
            inMaxIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 4));
            outMinIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 5));
            outMaxIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 6));
        }

        private void GrabInput(TokenSet ts)
        {
            // Each read passes the matching constant as the default value for GetValue.
            autoMin = ts[autoMinIP].GetValue(AUTO_MIN_DEF);
            autoMax = ts[autoMaxIP].GetValue(AUTO_MAX_DEF);
            inMin = ts[inMinIP].GetValue(IN_MIN_DEF);
            inMax = ts[inMaxIP].GetValue(IN_MAX_DEF);
            outMin = ts[outMinIP].GetValue(OUT_MIN_DEF);
            outMax = ts[outMaxIP].GetValue(OUT_MAX_DEF);
        }

        /// <summary>
        /// Critical Core Function.
        /// </summary>
        /// <param name="ts">TokenSet to process.</param>
        public override void Work(TokenSet ts)
        {
            // Grab values from ports
            GrabInput(ts);
            resOP.UpdateToken(filterHelper.Process(ts, srcIP));
        }

        private ImageType CalculateMatrix(ImageType source)
        {
            // Automatic bounds come from NumericTools over the whole source. Manual bounds may lie
            // inside the data range, and pixels outside them are handled by the clamp below.
            ushort min = autoMin ? NumericTools.Min(source) : inMin;
            ushort max = autoMax ? NumericTools.Max(source) : inMax;

            // q is the gain from the input span to the output span, computed in float so it can be
            // fractional or negative. For min 1000, max 3000 and output 0..65535, q = 65535 / 2000
            // = 32.7675. When min equals max, q stays 0 and every pixel becomes outMin, so there
            // is no division by zero. An outMin above outMax, or a manual min above max, makes q
            // negative and inverts the image.
            float q = 0f;
            if (max != min)
                q = ((float)outMax - outMin) / (max - min);
            var width = source.Width;
            var height = source.Height;

            var dest = new ImageType(width, height);
            // The first index of both arrays runs to Width and the second to Height.
            var s = (ushort[,])source;
            var d = (ushort[,])dest;
            
            for (var i = 0; i < width; i++)
            {
                for (var j = 0; j < height; j++)
                {
                    // The ushort difference is promoted to int, so it goes negative for pixels
                    // below a manual min. The float product is truncated toward zero before outMin
                    // is added. With the q above, pixel 2000 gives 1000 * 32.7675 = 32767.5, which
                    // becomes 32767.
                    int v = (int) ((s[i, j] - min)*q) + outMin;
                    // The clamp keeps out-of-range results valid: pixel 4000 gives 98302 and is
                    // stored as 65535, while pixel 500 gives -16383 and is stored as 0.
                    d[i, j] = (ushort) Math.Min(UInt16.MaxValue, Math.Max(UInt16.MinValue, v ));
                }   
            }

            return dest;
        }
    }
}
