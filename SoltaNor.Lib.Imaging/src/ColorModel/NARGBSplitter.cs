/*
 * Splits an incoming image into four channel matrices on the A, R, G and B outputs, for 8-bit,
 * 16-bit and float images with or without alpha. The matrix type advertised by the outputs follows
 * the input's image type through a shared mapping provider. Images with alpha pass their own
 * channels through. Images without alpha get a generated alpha matrix at the full value for their
 * depth. Every output reuses the input token's state, stream and index, and a NotSet or null input
 * sets all four outputs to NotSet.
 */
#region

using System;
using System.Collections.Generic;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Lib.Imaging.Properties;
using SoltaNor.Types.Base;
using SoltaNor.Types.Imaging;

#endregion

namespace SoltaNor.Lib.Imaging.ColorModel {
    [ResourceNodeInfo("Imaging_ColorModel")]
    public class NARGBSplitter : VisualNode {

        #region ctor

        /// <summary>
        /// The input accepts six image types, and the mapping makes the outputs advertise the
        /// matching matrix type. For example, RGBImage16 maps to Matrix&lt;ushort&gt; and
        /// ARGBImage32 maps to Matrix&lt;float&gt;.
        /// </summary>
        public NARGBSplitter() : base(true, false) {
            //  argbIP
            argbIP = new InPort(this, "image", new[] {
                typeof(ARGBImage), typeof(RGBImage), typeof(ARGBImage16), typeof(RGBImage16), typeof(ARGBImage32), typeof(RGBImage32)
                                                           });
            //  colorOPs
            MappingOutPortDataTypeProvider opDataTypeProvider = new MappingOutPortDataTypeProvider(argbIP,
                new Dictionary<Type, Type> {
                    {typeof(ARGBImage), typeof(Matrix<byte>)}, {typeof(RGBImage), typeof(Matrix<byte>)}, {typeof(ARGBImage16), typeof(Matrix<ushort>)}, 
                    {typeof(RGBImage16), typeof(Matrix<ushort>)}, {typeof(ARGBImage32), typeof(Matrix<float>)}, {typeof(RGBImage32), typeof(Matrix<float>)}
                                           });
            // All four outputs share one provider, so they always advertise the same matrix type.
            colorOPs = new[] {
                new OutPort(this, "A", opDataTypeProvider), new OutPort(this, "R", opDataTypeProvider),
                new OutPort(this, "G", opDataTypeProvider), new OutPort(this, "B", opDataTypeProvider)
                               };
        }

        #endregion

        #region prop

        private readonly InPort argbIP;

        /// <summary>
        /// The outputs are kept in the order A, R, G, B, and Work writes index 0 as alpha.
        /// </summary>
        private readonly OutPort[] colorOPs;

        #endregion

        protected override void InitVisualization(NodeVisualization nVis) {
            // node picture
            CustomAreaPicture = Resources.NARGBSplitter;

            //Portbeschriftung
            argbIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 0));
            for (int i = 0; i < colorOPs.Length; i++) {
                // Each output's array index becomes its caption position on the right side.
                colorOPs[i].AttachExtension(new PortVisualization(PortOrientation.RIGHT, i));
            }
        }

        public override void Work(TokenSet ts) {
            // read inputs...
            Token inputT = ts[argbIP];
            // State, stream and index are taken from the input token rather than from the token
            // set, and the same values are used for every output.
            TokenState inTS = inputT.State;
            Stream os = inputT.Stream;
            long index = inputT.Index;

            if (inTS == TokenState.NotSet || inputT.Value == null) {
                foreach (OutPort colorOP in colorOPs) {
                    colorOP.UpdateTokenNotSet(os, index);
                }
                return;
            }

            // Each branch needs both the value's runtime type and the port's SupportedDataType to
            // match. A value that fits no branch leaves all outputs untouched in this call.
            if (inputT.Value is ARGBImage && argbIP.SupportedDataType == typeof(ARGBImage)) {
                // ARGBImage -> ARGB
                ARGBImage image = (ARGBImage) inputT.Value;
                // The image's own channel matrices are passed on directly.
                colorOPs[0].UpdateToken(image.A, inTS, os, index);
                colorOPs[1].UpdateToken(image.R, inTS, os, index);
                colorOPs[2].UpdateToken(image.G, inTS, os, index);
                colorOPs[3].UpdateToken(image.B, inTS, os, index);
                return;
            }
            if (inputT.Value is RGBImage && argbIP.SupportedDataType == typeof(RGBImage)) {
                // RGBImage -> 255RGB
                RGBImage image = (RGBImage) inputT.Value;
                // The generated alpha takes its width from G and its height from R, and is filled
                // with 255, which means fully opaque.
                Matrix<byte> alpha = new Matrix<byte>(image.G.Width, image.R.Height, (byte) 255);
                alpha.Fill((byte) 255);
                colorOPs[0].UpdateToken(alpha, inTS, os, index);
                colorOPs[1].UpdateToken(image.R, inTS, os, index);
                colorOPs[2].UpdateToken(image.G, inTS, os, index);
                colorOPs[3].UpdateToken(image.B, inTS, os, index);
                return;
            }
            if (inputT.Value is ARGBImage16 && argbIP.SupportedDataType == typeof(ARGBImage16)) {
                // ARGBImage -> ARGB
                ARGBImage16 image = (ARGBImage16) inputT.Value;
                colorOPs[0].UpdateToken(image.A, inTS, os, index);
                colorOPs[1].UpdateToken(image.R, inTS, os, index);
                colorOPs[2].UpdateToken(image.G, inTS, os, index);
                colorOPs[3].UpdateToken(image.B, inTS, os, index);
                return;
            }
            if (inputT.Value is RGBImage16 && argbIP.SupportedDataType == typeof(RGBImage16)) {
                // RGBImage -> 255RGB
                RGBImage16 image = (RGBImage16) inputT.Value;
                // 16-bit images use 65535 as full alpha.
                Matrix<ushort> alpha = new Matrix<ushort>(image.G.Width, image.R.Height, (ushort) 65535);
                alpha.Fill((ushort) 65535);
                colorOPs[0].UpdateToken(alpha, inTS, os, index);
                colorOPs[1].UpdateToken(image.R, inTS, os, index);
                colorOPs[2].UpdateToken(image.G, inTS, os, index);
                colorOPs[3].UpdateToken(image.B, inTS, os, index);
                return;
            }

            if (inputT.Value is ARGBImage32 && argbIP.SupportedDataType == typeof(ARGBImage32)) {
                // ARGBImage -> ARGB
                ARGBImage32 image = (ARGBImage32) inputT.Value;
                colorOPs[0].UpdateToken(image.A, inTS, os, index);
                colorOPs[1].UpdateToken(image.R, inTS, os, index);
                colorOPs[2].UpdateToken(image.G, inTS, os, index);
                colorOPs[3].UpdateToken(image.B, inTS, os, index);
                return;
            }
            if (inputT.Value is RGBImage32 && argbIP.SupportedDataType == typeof(RGBImage32)) {
                // RGBImage -> 255RGB
                RGBImage32 image = (RGBImage32) inputT.Value;
                // Float images use 1f as full alpha.
                Matrix<float> alpha = new Matrix<float>(image.G.Width, image.R.Height, 1f);
                alpha.Fill(1f);
                colorOPs[0].UpdateToken(alpha, inTS, os, index);
                colorOPs[1].UpdateToken(image.R, inTS, os, index);
                colorOPs[2].UpdateToken(image.G, inTS, os, index);
                colorOPs[3].UpdateToken(image.B, inTS, os, index);
            }
        }
    }
}
