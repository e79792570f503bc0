/*
 * Fills the pattern with random bytes on each run. The base class supplies the size and the
 * matrix.
 */
using System;
using SoltaNor.Core;
using SoltaNor.Types.Base;

namespace SoltaNor.Lib.Imaging.Pattern
{
    [ResourceNodeInfo("Imaging_Pattern")]
    public class NPatternNoise : NPatternBase
    {

        protected override void PatternWork(TokenSet ts, Matrix<byte> pattern)
        {
            int width = pattern.Width;
            int height = pattern.Height;
            byte[,] data = pattern;
            
            // A new generator is made on each call, so each run gives a different image.
            Random r = new Random();

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    data[x, y] = (byte)r.Next(0, 255);
                }
            }
        }
    }
}
