/*
 * Assembles a Lab image from three float matrices for L, a and b. Not-set channel tokens are left
 * out of the state calculation. When all three lack a value, the output is not set. Otherwise each
 * missing channel is created at the largest width and height among the present ones and filled
 * with 0.5 before the LabImage32 is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Lib.Imaging.Properties;
using SoltaNor.Types.Base;
using SoltaNor.Types.Imaging;

namespace SoltaNor.Lib.Imaging.ColorModel
{
    [ResourceNodeInfo("Imaging_ColorModel")]
    public class NLabMerger : VisualNode
    {
        private readonly InPort[] colorIPs;
        private readonly OutPort labOP;

        public NLabMerger()
            : base(true, false)
        {
            colorIPs = new InPort[3];
            colorIPs[0] = new InPort(this, "L", typeof(Matrix<float>));
            colorIPs[1] = new InPort(this, "a", typeof(Matrix<float>));
            colorIPs[2] = new InPort(this, "b", typeof(Matrix<float>));
            labOP = new OutPort(this, "Lab", typeof(LabImage32));
            // The synchronisation mode starts at No and may be changed, so any subset of channels
            // can arrive unset and Work handles each case.
            IsSynchronizationModeChangeable = true;
            SynchronizationMode = SynchronizationMode.No;
        }

        protected override void InitVisualization(NodeVisualization nVis)
        {
            CustomAreaPicture = Resources.NLabMerger;
            for (int i = 0; i < colorIPs.Length; i++)
            {
                colorIPs[i].AttachExtension(new PortVisualization(PortOrientation.LEFT, i));
            }
            labOP.AttachExtension(new PortVisualization(PortOrientation.RIGHT));
        }

        public override void Work(TokenSet ts)
        {
            var tokens = new List<Token>();
            var exclude = new List<string>();
            foreach (InPort colorIP in colorIPs)
            {
                Token token = ts[colorIP];
                tokens.Add(token);
                // Exclusion depends only on the token state, so a set token holding something
                // other than a matrix is still counted.
                if (token.State == TokenState.NotSet) exclude.Add(colorIP.Name);
            }

            ts.ExcludeFromMinMaxCalculation(exclude.ToArray());
            TokenState state = ts.MinTokenState;

            var channels = new Matrix<float>[colorIPs.Length];
            bool b = true;
            for (int i = 0; i < colorIPs.Length; i++)
            {
                // A token without a matrix yields the null default, and b stays true only if all
                // three channels are null.
                channels[i] = tokens[i].GetValue<Matrix<float>>(null);
                if (channels[i] != null) b = false; // b == true - do not handle empty tokens!
            }

            // alle Token sind nicht gesetzt
            if (!b)
            {
                // find maximum size and setup all empty tokens
                int maxW;
                int maxH;
                // Example: L is null, a is 100x50 and b is 80x70. That gives maxW 100 and maxH 70,
                // so L becomes a 100x70 matrix of 0.5 while a and b keep their sizes.
                CalcMaxSize(channels, out maxW, out maxH);
                for (int i = 0; i < channels.Length; i++)
                {
                    if (channels[i] == null)
                    {
                        channels[i] = new Matrix<float>(maxW, maxH, 0.5f); // using grayer instead of black
                        channels[i].Fill(0.5f);
                    }
                }
                labOP.UpdateToken(new Token(new LabImage32(channels[0], channels[1], channels[2]),
                                            state, ts.StreamOfSet, ts.IndexOfSet));
            }
            else
            {
                labOP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
            }
        }

        private static void CalcMaxSize(IEnumerable<Matrix<float>> channels, out int w, out int h)
        {
            w = 0;
            h = 0;
            // Only non-null matrices count, and width and height are maximised separately, so the
            // result may match no single input.
            foreach (Matrix<float> m in channels.Where(b => b != null))
            {
                w = Math.Max(w, m.Width);
                h = Math.Max(h, m.Height);
            }
        }
    }
}
