/*
 * Linearly rescales a 32-bit float image from an input range to an output range, without clamping
 * the result. Work copies the six optional setting ports into fields through GrabInput. It then
 * lets ImageFilterHelper.Process run CalculateMatrix, registered as the 32-bit filter, on the
 * source port, and sends the result to the output port. CalculateMatrix depends on those fields,
 * so GrabInput must come first. For automatic bounds, CalculateBorders scans the image once and
 * returns both extremes through ref parameters.
 */
using System;
using System.Diagnostics;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Lib.Imaging.Filter;
using SoltaNor.Types.Base;
using ImageType = SoltaNor.Types.Base.Matrix<float>;

namespace SoltaNor.Lib.Imaging.Levels
{
    /// <summary>
    /// Filter to process dynamic 32-bit images.
    /// </summary>
    [ResourceNodeInfo("Imaging_Levels")]
    public class NDynamic32 : VisualNode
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

        private const bool AUTO_MIN_DEF = true;
        private const bool AUTO_MAX_DEF = true;
        /// <summary>
        /// The defaults describe the unit range 0..1 for both input and output. With the auto flags
        /// on, only the output range matters and the input bounds come from the image.
        /// </summary>
        private const float IN_MIN_DEF = 0.0f;
        private const float IN_MAX_DEF = 1.0f;
        private const float OUT_MIN_DEF = 0.0f;
        private const float OUT_MAX_DEF = 1.0f;

        private bool autoMin = AUTO_MIN_DEF;
        private bool autoMax = AUTO_MAX_DEF;
        private float inMin = IN_MIN_DEF;
        private float inMax = IN_MAX_DEF;
        private float outMin = OUT_MIN_DEF;
        private float outMax = OUT_MAX_DEF;

        #endregion

        private readonly ImageFilterHelper filterHelper;

        /// <summary>
        /// Constructor.
        /// </summary>
        public NDynamic32()
            : base(true, false)
        {
            // Only the 32-bit delegate is set on the helper, and Process invokes it with the
            // source matrix.
            filterHelper = new ImageFilterHelper
            {
                Filter32Bit = CalculateMatrix
            };

            // Create Ports
            srcIP = new InPort(this, "input", filterHelper.SupportedTypes);
            resOP = new OutPort(this, "output", srcIP);
            // Settings
            autoMinIP = new InPort(this, "autoMin", typeof(bool)) { IsMandatory = false };
            autoMaxIP = new InPort(this, "autoMax", typeof(bool)) { IsMandatory = false };

            inMinIP = new InPort(this, "inMin", typeof(float)) { IsMandatory = false };
            inMaxIP = new InPort(this, "inMax", typeof(float)) { IsMandatory = false };

            outMinIP = new InPort(this, "outMin", typeof(float)) { IsMandatory = false };
            outMaxIP = new InPort(this, "outMax", typeof(float)) { IsMandatory = false };

            AttachExtension(new InPortPersistenceExt());
        }

        /// <summary>
        /// init port defaults
        /// </summary>
        public override void OnInitPortDefaults()
        {
            base.OnInitPortDefaults();

            // Each setting port is seeded with its default, so a new node maps the image's own
            // extremes onto 0..1.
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
            // The settings ports occupy left-edge slots 1 to 6, in the order that GrabInput reads
            // them.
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
            // The scan starts from float.MaxValue and float.MinValue, the most negative float, so
            // the first pixel replaces both. Each value is replaced by the manual bound below when
            // its auto flag is off.
            float min = float.MaxValue;
            float max = float.MinValue;

            // One scan serves both bounds even when only one auto flag is set. The unneeded result
            // is discarded on the next lines.
            if (autoMax || autoMin)
            {
                CalculateBorders(source, ref min, ref max);
            }

            min = autoMin ? min : inMin;
            max = autoMax ? max : inMax;

            // q maps the input span onto the output span. q stays 0, and every pixel becomes
            // outMin, only when max and min are equal or differ by no more than float.Epsilon, the
            // smallest positive float. Very narrow ranges therefore still give very large gains.
            // For example, min 0.2, max 0.6 and output 0..1 give q = 2.5.
            float q = 0f;
            if (Math.Abs(max - min) > float.Epsilon)
                q = (outMax - outMin) / (max - min);
            var width = source.Width;
            var height = source.Height;

            var dest = new ImageType(width, height);
            // The first index of both arrays runs to Width and the second to Height.
            var s = (float[,])source;
            var d = (float[,])dest;

            for (var i = 0; i < width; i++)
            {
                for (var j = 0; j < height; j++)
                {
                    // No clamp is applied. With manual bounds 0.2..0.6 and the q above, pixel 0.5
                    // becomes 0.75 but pixel 0.8 becomes 1.5, outside the output range. A negative
                    // q, from outMin above outMax or a manual min above max, inverts the image.
                    d[i, j] = ((s[i, j] - min)*q) + outMin;                         
                }
            }

            return dest;
        }

        /// <summary>
        /// Lowers min and raises max until they cover every pixel of m, so the result depends on
        /// the start values, which the caller sets to the float extremes. An empty matrix leaves
        /// both unchanged.
        /// </summary>
        private static void CalculateBorders(ImageType m, ref float min, ref float max)
        {
            float width = m.Width;
            float height = m.Height;
            var ma = (float[,])m;
            for (var i = 0; i < width; ++i)
            {
                for (var j = 0; j < height; ++j)
                {
                    float v = ma[i, j];
                    // If a pixel is NaN, Math.Min and Math.Max return NaN, and that NaN then stays
                    // in min or max for the rest of the scan.
                    min = Math.Min(min, v);
                    max = Math.Max(max, v);
                }
            }
        }        
    }
}
