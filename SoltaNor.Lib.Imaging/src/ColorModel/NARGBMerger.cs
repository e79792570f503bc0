/*
 * Combines four single-channel matrices from the A, R, G and B inputs into one ARGB image, at the
 * bit depth currently selected in the shared VariablePrecisionManager. Work reads all four tokens
 * and takes the largest width and height among the channels that carry a matrix. It substitutes
 * generated matrices of that size for the missing channels and emits an 8-bit, 16-bit or float
 * image. If no channel carries a matrix of the selected element type, the output is set to NotSet
 * instead. The precision setting is written and read together with the node's own persisted
 * properties.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Lib.Imaging.Properties;
using SoltaNor.Persistence;
using SoltaNor.Types.Base;
using SoltaNor.Types.Imaging;

#endregion

namespace SoltaNor.Lib.Imaging.ColorModel {
    [ResourceNodeInfo("Imaging_ColorModel")]
    public class NARGBMerger : VisualNode {
        #region ctor

        /// <summary>
        /// The ports are built through vpm's providers, so the matrix type the inputs accept and
        /// the image type the output offers follow vpm's precision. vpm is usable here because
        /// instance field initializers run before the constructor body.
        /// </summary>
        public NARGBMerger() : base(true, true) {
            //  colorIPs
            colorIPs = new[] {
                new InPort(this, "A", vpm.MatrixInPortProvider), new InPort(this, "R", vpm.MatrixInPortProvider),
                new InPort(this, "G", vpm.MatrixInPortProvider), new InPort(this, "B", vpm.MatrixInPortProvider)
                               };

            //  argbOP
            argbOP = new OutPort(this, "ARGB", vpm.ARGBOutPortProvider);

            IsSynchronizationModeChangeable = true;
            SynchronizationMode = SynchronizationMode.IndexGroup;
        }

        #endregion

        #region prop

        /// <summary>
        /// The inputs are kept in the fixed order A, R, G, B. Work builds the image from indices 0
        /// to 3 and treats index 0 as alpha.
        /// </summary>
        private readonly InPort[] colorIPs;

        private readonly OutPort argbOP;

        /// <summary>
        /// Holds the selected bit depth, which is shared by the port providers, the control panel
        /// and the precision switch in Work.
        /// </summary>
        private readonly VariablePrecisionManager vpm = new VariablePrecisionManager();

        #endregion

        protected override void InitControlPanel(NodeControlPanelExtension ctrlPanelExt) {
            // The panel edits vpm's precision, which decides which branch Work takes.
            ctrlPanelExt.Control = vpm.CreatePrecisionControl();
        }

        protected override void InitVisualization(NodeVisualization nVis) {
            // node picture
            CustomAreaPicture = Resources.NARGBMerger;

            //Portbeschriftung
            for (int i = 0; i < colorIPs.Length; i++) {
                // Each port's array index becomes its caption position, so the inputs appear in
                // the order A, R, G, B.
                colorIPs[i].AttachExtension(new PortVisualization(PortOrientation.LEFT, i));
            }
            argbOP.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 0));
        }

        public override void Work(TokenSet ts) {
            // read inputs...
            List<Token> tokens = new List<Token>();
            // Collects the names of inputs whose token is NotSet.
            List<string> notSetInPorts = new List<string>();
            foreach (InPort inPort in colorIPs) {
                Token token = ts[inPort];

                tokens.Add(token);

                if (token.State == TokenState.NotSet) {
                    notSetInPorts.Add(inPort.Name);
                }
            }
            // The NotSet inputs are excluded before MinTokenState is read. The state later given
            // to the output token is therefore computed without those ports, which would not
            // happen if the two lines were swapped.
            ts.ExcludeFromMinMaxCalculation(notSetInPorts.ToArray());
            TokenState tStateMin = ts.MinTokenState;



            // Only the branch matching the current precision runs. A precision outside these three
            // falls through to the NotSet update at the end.
            if (vpm.Precision == BitDepth.Low8Bit) {
                Matrix<byte>[] colorMs = new Matrix<byte>[colorIPs.Length];
                bool allMNull = true;
                for (int i = 0; i < colorIPs.Length; i++) {
                    // GetValue with a null fallback gives null for a channel without a matrix of
                    // this element type, and that null marks the channel as missing below.
                    colorMs[i] = tokens[i].GetValue<Matrix<byte>>(null);
                    if (colorMs[i] != null) {
                        allMNull = false;
                        continue;
                    }
                }

                if (!allMNull) {
                    int w, h;
                    // Example: with A and B missing, R at 640x480 and G at 800x600, this gives w =
                    // 800 and h = 600. The generated A and B matrices are then 800x600.
                    CalcMaxSize(colorMs, out w, out h);
                    for (int i = 0; i < colorMs.Length; i++) {
                        if (colorMs[i] == null) {
                            // A missing channel is replaced by a new w by h matrix, constructed
                            // with 255 as its third argument.
                            colorMs[i] = new Matrix<byte>(w, h, (byte) 255);
                            if (i == 0) {
                                // A missing alpha is also filled with 255, so the merged image is
                                // fully opaque wherever no alpha was supplied.
                                colorMs[i].Fill((byte) 255); // maskieren / demaskieren
                            }
                        }
                    }

                    // The image carries the minimum state computed above, plus the set's stream
                    // and index.
                    argbOP.UpdateToken(new Token(new ARGBImage(colorMs[0], colorMs[1], colorMs[2], colorMs[3]), tStateMin, ts.StreamOfSet, ts.IndexOfSet));
                    // Returning here skips the NotSet update at the end of the method.
                    return;
                }
            }
            else if (vpm.Precision == BitDepth.Mid16Bit) {
                Matrix<ushort>[] colorMs = new Matrix<ushort>[colorIPs.Length];
                bool allMNull = true;
                for (int i = 0; i < colorIPs.Length; i++) {
                    colorMs[i] = tokens[i].GetValue<Matrix<ushort>>(null);
                    if (colorMs[i] != null) {
                        allMNull = false;
                        continue;
                    }
                }

                if (!allMNull) {
                    int w, h;
                    CalcMaxSize(colorMs, out w, out h);
                    for (int i = 0; i < colorMs.Length; i++) {
                        if (colorMs[i] == null) {
                            colorMs[i] = new Matrix<ushort>(w, h, (ushort) 65535);
                            if (i == 0) {
                                colorMs[i].Fill((ushort) 65535); // maskieren / demaskieren
                            }
                        }
                    }

                    argbOP.UpdateToken(new Token(new ARGBImage16(colorMs[0], colorMs[1], colorMs[2], colorMs[3]), tStateMin, ts.StreamOfSet, ts.IndexOfSet));
                    return;
                }
            }
            else if (vpm.Precision == BitDepth.High32BitFloat) {
                Matrix<float>[] colorMs = new Matrix<float>[colorIPs.Length];
                bool allMNull = true;
                for (int i = 0; i < colorIPs.Length; i++) {
                    colorMs[i] = tokens[i].GetValue<Matrix<float>>(null);
                    if (colorMs[i] != null) {
                        allMNull = false;
                        continue;
                    }
                }

                if (!allMNull) {
                    int w, h;
                    CalcMaxSize(colorMs, out w, out h);
                    for (int i = 0; i < colorMs.Length; i++) {
                        if (colorMs[i] == null) {
                            // In float precision a missing color channel is constructed with 0f,
                            // while a missing alpha is filled with 1f, the full value at this
                            // depth.
                            colorMs[i] = new Matrix<float>(w, h, 0f);
                            if (i == 0) {
                                colorMs[i].Fill(1f); // maskieren / demaskieren
                            }
                        }
                    }

                    argbOP.UpdateToken(new Token(new ARGBImage32(colorMs[0], colorMs[1], colorMs[2], colorMs[3]), tStateMin, ts.StreamOfSet, ts.IndexOfSet));
                    return;
                }
            }


            // Reached when no channel had a matrix of the selected type, or when the precision
            // matched no branch.
            argbOP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);

        }

        /// <summary>
        /// Takes the largest width and the largest height separately over the non-null matrices.
        /// The result can therefore match no single channel: 800x400 and 600x600 give 800x600. With
        /// no non-null matrix, both values stay 0.
        /// </summary>
        private static void CalcMaxSize<T>(IEnumerable<Matrix<T>> channels, out int w, out int h) {
            w = 0;
            h = 0;
            var matrixes = channels.Where(b => b != null);
            foreach (Matrix<T> c in matrixes) {
                w = Math.Max(w, c.Width);
                h = Math.Max(h, c.Height);
            }
        }

        #region persistence

        public override void OnRestore(IPropertyReader pr) {
            // The base state is read first and the precision after it, matching the order in which
            // OnStore writes them.
            base.OnRestore(pr);
            vpm.OnRestore(pr);
        }

        public override void OnStore(IPropertyWriter pw) {
            base.OnStore(pw);
            vpm.OnStore(pw);
        }

        #endregion

    }
}
