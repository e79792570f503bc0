/*
 * Fills the whole pattern image with one flat ARGB colour taken from four byte ports, using the
 * base class's size handling and preview.
 */
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Types.Imaging;

namespace SoltaNor.Lib.Imaging.Pattern
{
    [ResourceNodeInfo("Imaging_Pattern")]
    public class NColorPatternFlat : NColorPatternBase
    {
        #region Fields

        private readonly InPort aIP;
        private readonly InPort rIP;
        private readonly InPort gIP;
        private readonly InPort bIP;

        #endregion

        #region Constructors

        public NColorPatternFlat()
        {
            aIP = new InPort(this, "a", typeof (byte));
            rIP = new InPort(this, "r", typeof (byte));
            gIP = new InPort(this, "g", typeof (byte));
            bIP = new InPort(this, "b", typeof (byte));
        }

        #endregion

        public override void OnInitPortDefaults()
        {
            base.OnInitPortDefaults();

            // The defaults give opaque green: A=255, R=0, G=255, B=0.
            aIP.UpdateToken(new Token((byte) 255, TokenState.Valid));
            rIP.UpdateToken(new Token((byte) 0, TokenState.Valid));
            gIP.UpdateToken(new Token((byte) 255, TokenState.Valid));
            bIP.UpdateToken(new Token((byte) 0, TokenState.Valid));
        }

        protected override void PatternWork(TokenSet ts, ARGBImage pattern)
        {
            // The size is taken from the alpha plane, and the loops use these bounds to write all
            // four planes.
            int width = pattern.A.Width;
            int height = pattern.A.Height;

            byte[,] vdstA = pattern.A;
            byte[,] vdstR = pattern.R;
            byte[,] vdstG = pattern.G;
            byte[,] vdstB = pattern.B;

            // A port without a value falls back to 0, so a missing alpha gives a fully transparent
            // colour.
            byte vsrcA = ts[aIP].GetValue<byte>(0);
            byte vsrcR = ts[rIP].GetValue<byte>(0);
            byte vsrcG = ts[gIP].GetValue<byte>(0);
            byte vsrcB = ts[bIP].GetValue<byte>(0);

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    vdstA[x, y] = vsrcA;
                    vdstR[x, y] = vsrcR;
                    vdstG[x, y] = vsrcG;
                    vdstB[x, y] = vsrcB;
                }
            }
        }
    }
}
