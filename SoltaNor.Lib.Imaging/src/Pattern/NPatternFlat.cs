/*
 * Fills the whole pattern with the single byte from its value port. The base class supplies the
 * size and the matrix. The value port starts at 128 with a Valid token.
 */
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Model;
using SoltaNor.Types.Base;

namespace SoltaNor.Lib.Imaging.Pattern
{
    [ResourceNodeInfo("Imaging_Pattern")]
    public class NPatternFlat : NPatternBase
    {
        private readonly InPort valueIP;

        #region Constructors, Destructors

        public NPatternFlat()
        {
            // This port gets no PortVisualization here, unlike the ports of the other pattern
            // nodes.
            valueIP = new InPort(this, "value", typeof (byte));
        }

        #endregion

        #region INode Members

        public override void OnInitPortDefaults()
        {
            base.OnInitPortDefaults();
            // The state is given explicitly as Valid along with the default grey.
            valueIP.UpdateToken(new Token((byte)128, TokenState.Valid));
        }

        #endregion

        #region VisualNode Members

        protected override void PatternWork(TokenSet ts, Matrix<byte> pattern)
        {
            int width = pattern.Width;
            int height = pattern.Height;

            byte[,] data = pattern;

            Token t = ts[valueIP];
            // Falls back to 0, which is black, when the token holds no usable value.
            byte val = t.GetValue<byte>(0);

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    data[x, y] = val;
                }
            }
        }
        #endregion
    }
}
