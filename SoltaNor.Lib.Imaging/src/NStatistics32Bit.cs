/*
 * Computes summary statistics of a floating-point image for a node graph. Work takes a
 * Matrix<float> from the source port and in one pass fills a 256-bin histogram from values scaled
 * by 255, gathering the count, extremes and a double-precision sum. Two further passes add squared
 * and fourth-power deviations, then cubed deviations scaled by the standard deviation, all
 * measured from the float mean. The results sit in fields that UpdateOutputs sends with the input
 * token's state, stream and index, and they keep earlier values when no matrix arrives.
 */
using System;

using SoltaNor.Core;
using SoltaNor.Types.Base;
using SoltaNor.Ext.Visual;

namespace  SoltaNor.Lib.Imaging
{
    [ResourceNodeInfo("Imaging")]
    public class NStatistics32Bit : VisualNode
    {
        private readonly InPort sourceIP;
        private readonly OutPort distOP, countOP, minOP, maxOP, spanOP, meanOP, sumOP, varianceOP, stdDevOP, obliquityOP, excessOP;

        /// <summary>
        /// Histogram sent on the histogram output; it is the very vector the first pass fills.
        /// </summary>
        private Vector<int> dist;
        private Int64 count;
        private float min, max, span;
        /// <summary>
        /// Summed in double so a long run of float pixels keeps more precision than a float running
        /// total would.
        /// </summary>
        private Double sum;
        private float mean;
        private Double variance, stdDev, obliquity, excess;

        public NStatistics32Bit()
            : base(true, false)
        {
            sourceIP = new InPort(this, "source", typeof(Matrix<float>));
            distOP = new OutPort(this, "histogram", typeof(Vector<int>));
            countOP = new OutPort(this, "pixelCount", typeof(Int64));
            minOP = new OutPort(this, "minimum", typeof(float));
            maxOP = new OutPort(this, "maximum", typeof(float));
            spanOP = new OutPort(this, "spread", typeof(float));
            meanOP = new OutPort(this, "meanValue", typeof(float));
            sumOP = new OutPort(this, "sum", typeof(Double));
            varianceOP = new OutPort(this, "variance", typeof(Double));
            stdDevOP = new OutPort(this, "standardDeviation", typeof(Double));
            obliquityOP = new OutPort(this, "obliquity", typeof(Double));
            excessOP = new OutPort(this, "excess", typeof(Double));
        }

        /// <summary>
        /// Same layout as the 16-bit node without the entropy slot: scalar outputs numbered 0 to 9
        /// on the left, the histogram at 100.
        /// </summary>
        protected override void InitVisualization(NodeVisualization nVis)
        {
            countOP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 0));
            minOP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 1));
            maxOP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 2));
            spanOP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 3));
            meanOP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 4));
            sumOP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 5));
            varianceOP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 6));
            stdDevOP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 7));
            obliquityOP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 8));
            excessOP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 9));
            distOP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 100));
        }

        public override void Work(TokenSet ts)
        {
            var t = ts[sourceIP];
            var M = t.GetValue<Matrix<float>>();
            
            if (M != null)
            {
                int d1 = M.Width;
                int d2 = M.Height;
               
                // 256 bins; pixels map to them by scaling with 255 in the first pass.
                Vector<int> d = new Vector<int>(1 << 8, 0); 
                // Widened before multiplying so Width * Height cannot overflow int.
                count = (Int64)d1 * d2;
                double c = count;
                
                float[,] p = M; 
                int[] r = d; 
                
                // Single.MinValue is the most negative float, so even an all-negative image still
                // replaces max.
                min = Single.MaxValue;
                max = Single.MinValue; 
                sum = 0;
                
                for (int i = 0; i < d1; i++)
                {
                    for (int j = 0; j < d2; j++)
                    {
                        float v = p[i, j];
                        
                        // Scales by 255, clamps to 0..255 and truncates: 0.5 gives 127.5 and bin
                        // 127, 1.2 gives 306 and bin 255, -0.3 gives bin 0, so out-of-range values
                        // collect in the end bins.
                        int g = (int)Math.Min(d.Length - 1, Math.Max(0.0f, v * 255.0f));
                        r[g]++;

                        if (v < min)
                        {
                            min = v;
                        }
                        if (v > max)
                        {
                            max = v;
                        }
                        sum += v;
                    }
                }

                span = max - min;
                // mean is kept as a float, and the deviations below subtract it from each pixel
                // widened to double.
                mean = Convert.ToSingle(sum / count);                

                double s = 0, f = 0; //sum and forth power
                for (int i = 0; i < d1; i++)
                {
                    for (int j = 0; j < d2; j++)
                    {
                        double di = (double)p[i, j] - mean;
                        s += Math.Pow(di, 2);
                        f += Math.Pow(di, 4);
                    }
                }
                // Sample variance over c - 1; s / c is the second central moment used for excess.
                variance = s / (c - 1.0);
                stdDev = Math.Sqrt(variance);
                // Fourth central moment over the squared second moment, with no 3 subtracted.
                excess = (f / c) / Math.Pow(s / c, 2);

                // Each cubed deviation is multiplied by 1 / stdDev cubed while summing, as in the
                // 16-bit node.
                double sk = 0, C = 1.0 / Math.Pow(stdDev, 3);
                for (int i = 0; i < d1; i++)
                {
                    for (int j = 0; j < d2; j++)
                    {
                        double di = (double)p[i, j] - mean;
                        sk += Math.Pow(di, 3) * C;
                    }
                }
                // Adjusted sample skewness factor c / ((c - 1)(c - 2)); with 10 pixels it is 10 /
                // 72, about 0.139.
                obliquity = sk * (c / ((c - 1.0) * (c - 2.0)));

                // No folding is needed here, unlike the 16-bit node, since the first pass already
                // used 256 bins.
                dist = d;
            }

            UpdateOutputs(t);
        }

        /// <summary>
        /// Sends eleven values with the source token's state, stream and index, or marks each
        /// output NotSet when the input is NotSet.
        /// </summary>
        private void UpdateOutputs(Token t)
        {
            TokenState s = t.State;
            Stream str = t.Stream;
            Int64 i = t.Index;

            if (t.State != TokenState.NotSet)
            {
                distOP.UpdateToken(new Token(dist, s, str, i));
                countOP.UpdateToken(new Token(count, s, str, i));
                minOP.UpdateToken(new Token(min, s, str, i));
                maxOP.UpdateToken(new Token(max, s, str, i));
                spanOP.UpdateToken(new Token(span, s, str, i));
                meanOP.UpdateToken(new Token(mean, s, str, i));
                sumOP.UpdateToken(new Token(sum, s, str, i));
                varianceOP.UpdateToken(new Token(variance, s, str, i));
                stdDevOP.UpdateToken(new Token(stdDev, s, str, i));
                obliquityOP.UpdateToken(new Token(obliquity, s, str, i));
                excessOP.UpdateToken(new Token(excess, s, str, i));
           }
            else
            {
                distOP.UpdateTokenNotSet(str, i);
                countOP.UpdateTokenNotSet(str, i);
                minOP.UpdateTokenNotSet(str, i);
                maxOP.UpdateTokenNotSet(str, i);
                spanOP.UpdateTokenNotSet(str, i);
                meanOP.UpdateTokenNotSet(str, i);
                sumOP.UpdateTokenNotSet(str, i);
                varianceOP.UpdateTokenNotSet(str, i);
                stdDevOP.UpdateTokenNotSet(str, i);
                obliquityOP.UpdateTokenNotSet(str, i);
                excessOP.UpdateTokenNotSet(str, i);
           }
        }
    }
}
