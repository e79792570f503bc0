/*
 * Computes summary statistics of a 16-bit image for a node graph. Work takes a Matrix<UInt16> from
 * the source port and makes three passes over it. The first pass builds a 65536-bin histogram and
 * gathers the count, extremes and sum. The second adds squared and fourth-power deviations from
 * the rounded mean, and the third adds scaled cubed deviations. The fine histogram is then folded
 * into 256 bins, which CalcEntropie reads, and the results sit in fields shared by Work,
 * CalcEntropie and UpdateOutputs, which sends them on with the input token's state, stream and
 * index.
 */
using System;

using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Types.Base;

namespace SoltaNor.Lib.Imaging
{
    [ResourceNodeInfo("Imaging")]
    public class NStatistics16Bit : VisualNode
    {
        private readonly InPort sourceIP;
        private readonly OutPort distOP, countOP, minOP, maxOP, spanOP, meanOP, sumOP, varianceOP, stdDevOP, obliquityOP, excessOP, entropyOP;

        /// <summary>
        /// Coarse 256-bin histogram sent on the histogram output and read by CalcEntropie; Work
        /// rebuilds it only when a matrix arrives, like the other statistic fields.
        /// </summary>
        private Vector<int> dist;
        private Int64 count;
        private UInt16 min, max, span;
        private Int64 sum;
        private UInt16 mean;
        private Double variance, stdDev, obliquity, excess, entropy;

        public NStatistics16Bit()
            : base(true, false)
        {
            sourceIP = new InPort(this, "source", typeof(Matrix<UInt16>));
            distOP = new OutPort(this,"histogram", typeof(Vector<int>));
            countOP = new OutPort(this, "pixelCount", typeof(Int64));            
            minOP = new OutPort(this, "minimum", typeof(UInt16));
            maxOP = new OutPort(this, "maximum", typeof(UInt16));
            spanOP = new OutPort(this, "spread", typeof(UInt16));
            meanOP = new OutPort(this, "meanValue", typeof(UInt16));            
            sumOP = new OutPort(this, "sum", typeof(Int64)); 
            varianceOP = new OutPort(this, "variance", typeof(Double));
            stdDevOP = new OutPort(this, "standardDeviation", typeof(Double));
            obliquityOP = new OutPort(this, "obliquity", typeof(Double));
            excessOP = new OutPort(this, "excess", typeof(Double));
            entropyOP = new OutPort(this, "entropy", typeof(Double));
        }

        /// <summary>
        /// Places every output port on the left; the scalar outputs are numbered 0 to 10 in
        /// declaration order and the histogram is given 100.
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
            entropyOP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 10));
            distOP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 100));
        }

        public override void Work(TokenSet ts)
        {
            var t = ts[sourceIP];
            var M = t.GetValue<Matrix<UInt16>>();

            if (M != null)
            {
                int d1 = M.Width;
                int d2 = M.Height;
 
                // One bin per possible UInt16 value, so r[v] below can take any pixel without a
                // range check.
                Vector<int> d = new Vector<int>(1 << 16, 0); 
                // Widening to Int64 before multiplying keeps Width * Height from overflowing int
                // on large images.
                count = (Int64)d1 * d2;
                double c = count;
                
                UInt16[,] p = M; 
                int[] r = d; 
                
                // Start at the opposite extremes so the first pixel sets both; with zero pixels
                // they stay at 65535 and 0.
                min = UInt16.MaxValue;
                max = 0; 
                sum = 0;
                
                for (int i = 0; i < d1; i++)
                {
                    for (int j = 0; j < d2; j++)
                    {
                        UInt16 v = p[i, j];
                        r[v]++;
                        if (v < min)
                        {
                            min = v;
                        }
                        if (v > max)
                        {
                            max = v;
                        }
                        // An Int64 total leaves room: at 65535 per pixel it takes about 1.4e14
                        // pixels to overflow.
                        sum += v;
                    }
                }

                // Both operands widen to int, so with no pixels 0 - 65535 gives -65535, which
                // Math.Max turns into a span of 0.
                span = Convert.ToUInt16(Math.Max(max - min, 0)); //maybe dangerous
                // Convert.ToUInt16 rounds to the nearest integer with ties to even, so a true mean
                // of 2.5 becomes 2, and every deviation below is measured from this rounded value.
                mean = Convert.ToUInt16(count == 0 ? 0.0 : (double)sum / count);

                double s = 0, f = 0; //sum and forth power
                for (int i = 0; i < d1; i++)
                {
                    for (int j = 0; j < d2; j++)
                    {                        
                        double di = p[i, j] - mean;
                        s += Math.Pow(di,2);
                        f += Math.Pow(di,4);
                    }
                }
                // Dividing by c - 1 gives the sample variance, while s / c on the next lines
                // serves as the second central moment.
                variance = s / (c - 1.0);
                stdDev = Math.Sqrt(variance);
                // Fourth central moment over the squared second moment, with no 3 subtracted, so
                // normally distributed data gives about 3.
                excess = (f/c)/Math.Pow(s/c, 2);
       
                // Each cubed deviation is scaled by 1 / stdDev cubed as it is summed.
                double sk = 0, C = 1.0 / Math.Pow(stdDev, 3);
                for (int i = 0; i < d1; i++)
                {
                    for (int j = 0; j < d2; j++)
                    { 
                        double di = p[i, j] - mean;
                        sk += Math.Pow(di, 3) * C;
                    }
                }
                // The factor c / ((c - 1)(c - 2)) gives the adjusted sample skewness; for 100
                // pixels it is 100 / 9702, about 0.0103.
                obliquity = sk*(c/((c - 1.0)*(c - 2.0)));

                dist = new Vector<int>(256);

                // Folds 65536 bins into 256 by dropping the low byte, so values 768 to 1023 all
                // land in bin 3 (1000 >> 8 = 3).
                for (int i = 0; i < r.Length; i++)
                    dist[i >> 8] += r[i]; 

                // Must follow the rebuild of dist, since it reads dist and count.
                CalcEntropie();
            }

            UpdateOutputs(t);
        }

        /// <summary>
        /// Forwards each statistic with the source token's state, stream and index; a NotSet input
        /// marks every output NotSet instead, whatever the fields hold.
        /// </summary>
        private void UpdateOutputs(Token t)
        {
            TokenState s = t.State;
            Stream str = t.Stream;
            Int64 i = t.Index;

            if (t.State != TokenState.NotSet)
            {
                distOP.UpdateToken( new Token( dist, s, str, i ) );
                countOP.UpdateToken( new Token( count, s, str, i ) );
                minOP.UpdateToken( new Token( min, s, str, i ) ); 
                maxOP.UpdateToken( new Token( max, s, str, i ) );
                spanOP.UpdateToken( new Token( span, s, str, i ) );    
                meanOP.UpdateToken( new Token( mean, s, str, i ) );
                sumOP.UpdateToken( new Token( sum, s, str, i ) );
                varianceOP.UpdateToken( new Token( variance, s, str, i ) );
                stdDevOP.UpdateToken( new Token( stdDev, s, str, i ) );
                obliquityOP.UpdateToken( new Token( obliquity, s, str, i ) );
                excessOP.UpdateToken( new Token( excess, s, str, i ) );
                entropyOP.UpdateToken( new Token( entropy, s, str, i ) );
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
                entropyOP.UpdateTokenNotSet(str, i);
            }
        }

        /// <summary>
        /// Shannon entropy in nats of the 256-bin histogram, taking each bin's share of count as
        /// its probability. Empty bins are skipped because p log p tends to 0 there, and four
        /// equally filled bins give ln 4, about 1.386.
        /// </summary>
        private void CalcEntropie()
        {
            Double e = 0.0;
            int n = dist.Length; 
            
            for (int i = 0; i < n; i++)
            {
                if (dist[i] != 0)
                {
                    double p = (double)dist[i] / count; 
                    e += p * Math.Log(p);
                }
            }
            entropy = -e;
        }
    }
}
