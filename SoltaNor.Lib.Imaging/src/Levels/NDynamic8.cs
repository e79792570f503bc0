/*
 * Linearly maps the values of an 8-bit image from an input range onto an output range and clamps
 * every result to 0..255. On each Work call, GrabInput copies the optional setting ports into
 * fields, and ImageFilterHelper.Process is then run on the source port. Process uses
 * CalculateMatrix as its 8-bit filter, and its token goes to the output port. Because
 * CalculateMatrix reads the fields filled by GrabInput, that call order must stay. The auto flags
 * replace a manual bound with the image's own minimum or maximum.
 */
using System;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Lib.Imaging.Filter;
using SoltaNor.Types.Base;
using ImageType = SoltaNor.Types.Base.Matrix<byte>;

namespace SoltaNor.Lib.Imaging.Levels
{
    /// <summary>
    /// Filter to process dynamic 8-bit images.
    /// </summary>
    [ResourceNodeInfo("Imaging_Levels")]
    public class NDynamic8 : VisualNode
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
        /// These constants are both the initial port tokens and the GetValue defaults. Together
        /// they mean automatic input bounds stretched to the full 0..255 range.
        /// </summary>
        private const byte IN_MIN_DEF = byte.MinValue;
        private const byte IN_MAX_DEF = byte.MaxValue;
        private const byte OUT_MIN_DEF = byte.MinValue;
        private const byte OUT_MAX_DEF = byte.MaxValue;

        private bool autoMin = AUTO_MIN_DEF;
        private bool autoMax = AUTO_MAX_DEF;
        /// <summary>
        /// inMin and outMin rely on the field default of 0, which equals byte.MinValue. GrabInput
        /// replaces all six fields before every filter run anyway.
        /// </summary>
        private byte inMin;
        private byte inMax = IN_MAX_DEF;
        private byte outMin;
        private byte outMax = OUT_MAX_DEF;

        #endregion

        private readonly ImageFilterHelper filterHelper;

        /// <summary>
        /// Constructor.
        /// </summary>
        public NDynamic8()
            : base(true, false)
        {
            // CalculateMatrix is the only filter delegate given to the helper here, for 8-bit
            // sources.
            filterHelper = new ImageFilterHelper
            {
                Filter8Bit = CalculateMatrix
            };

            // Create Ports
            srcIP = new InPort(this, "input", filterHelper.SupportedTypes);
            resOP = new OutPort(this, "output", srcIP);
            // Settings
            autoMinIP = new InPort(this, "autoMin", typeof(bool)) { IsMandatory = false };
            autoMaxIP = new InPort(this, "autoMax", typeof(bool)) { IsMandatory = false };

            inMinIP = new InPort(this, "inMin", typeof(byte)) { IsMandatory = false };
            inMaxIP = new InPort(this, "inMax", typeof(byte)) { IsMandatory = false };

            outMinIP = new InPort(this, "outMin", typeof(byte)) { IsMandatory = false };
            outMaxIP = new InPort(this, "outMax", typeof(byte)) { IsMandatory = false };

            AttachExtension(new InPortPersistenceExt());
        }

        /// <summary>
        /// init port defaults
        /// </summary>
        public override void OnInitPortDefaults()
        {
            base.OnInitPortDefaults();

            // Seeding each setting port with its default makes a new node auto-stretch to the full
            // range.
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
            // The settings ports go on the left edge in slots 1 to 6, in the order GrabInput reads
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
            // The matching constant is passed to GetValue as the default.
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
            // NumericTools supplies the image extremes when the auto flags are set. Manual bounds
            // may cut inside the data, and the clamp below absorbs pixels outside them.
            byte min = autoMin ? NumericTools.Min(source) : inMin;
            byte max = autoMax ? NumericTools.Max(source) : inMax;

            // The gain is computed in float because it is usually fractional. Bounds 50..200 with
            // output 0..255 give q = 255 / 150 = 1.7. Equal bounds leave q at 0, so every pixel
            // becomes outMin instead of dividing by zero. A reversed output range, or a manual min
            // above max, gives a negative q and an inverted image.
            float q = 0f;
            if (max != min)
                q = ((float)outMax - outMin) / (max - min);
            var width = source.Width;
            var height = source.Height;

            var dest = new ImageType(width, height);
            // The first index of both arrays runs to Width and the second to Height.
            var s = (byte[,])source;
            var d = (byte[,])dest;

            for (var i = 0; i < width; i++)
            {
                for (var j = 0; j < height; j++)
                {
                    // The byte difference is promoted to int and may be negative, and the product
                    // is truncated toward zero. With q = 1.7, pixel 100 gives 50 * 1.7 = 85.
                    int v = (int)((s[i, j] - min) * q) + outMin;
                    // Pixel 220 gives 289 and is stored as 255, while pixel 40 below a manual min
                    // of 50 gives -17 and is stored as 0.
                    d[i, j] = (byte)Math.Min(byte.MaxValue, Math.Max(byte.MinValue, v));
                }
            }

            return dest;
        }
    }
}
