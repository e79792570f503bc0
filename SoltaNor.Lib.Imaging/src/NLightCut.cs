/*
 * Samples an 8-bit image along the straight line from point1 to point2 and outputs the values as a
 * byte vector. Work reads the image and both points into fields. BuildDist then clamps the points
 * into the image and takes one sample per unit of line length. An all-unset token set or a missing
 * image produces a not-set output instead. BuildDist and CheckPoint depend on the fields Work
 * assigns first.
 */
using System;
using System.Drawing;

using SoltaNor.Core;
using SoltaNor.Ext.Visual;

using SoltaNor.Types.Base;

namespace SoltaNor.Lib.Imaging
{
    [ResourceNodeInfo("Imaging")]
    public class NLightCut : VisualNode
    {
        /// <summary>
        /// Both defaults are the origin, so unconnected point ports give a zero-length line and no
        /// samples.
        /// </summary>
        private readonly Point DEF_POINT1 = new Point(0, 0);
        private readonly Point DEF_POINT2 = new Point(0, 0);

        private readonly InPort srcIP;
        private readonly InPort p1IP;
        private readonly InPort p2IP;

        private readonly OutPort cutOP;

        private IMDO<byte> src;
        private Point p1 = new Point(0, 0);
        private Point p2 = new Point(0, 0);
        private Vector<byte> dist;

        public NLightCut()
            : base(true, false)
        {
            srcIP = new InPort(this, "image", typeof(IMDO<byte>));
            p1IP = new InPort(this, "point1", typeof(Point));
            p2IP = new InPort(this, "point2", typeof(Point));

            cutOP = new OutPort(this, "cut", typeof(Vector<byte>));

            AttachExtension(new InPortPersistenceExt());
        }

        public override void OnInitPortDefaults()
        {
            base.OnInitPortDefaults();

            p1IP.UpdateToken(new Token(DEF_POINT1));
            p2IP.UpdateToken(new Token(DEF_POINT2));
        }

        private void BuildDist()
        {
            byte[] dist = null;
            if (src != null)
            {
                p1 = CheckPoint(p1);
                p2 = CheckPoint(p2);

                // The sample count is the Euclidean distance, truncated: (0,0) to (3,4) gives 5.
                int distCount = (int)Math.Sqrt(Math.Pow(p1.X - p2.X, 2) + Math.Pow(p1.Y - p2.Y, 2));
                if (distCount > 0)
                {
                    // In that example stepX is 0.6 and stepY 0.8, so samples fall at (0,0), (0,0),
                    // (1,1), (1,2) and (2,3). Since i stops at distCount - 1, p2 itself is never
                    // sampled.
                    double stepX = ((double)p2.X - p1.X) / distCount;
                    double stepY = ((double)p2.Y - p1.Y) / distCount;

                    dist = (byte[])new Vector<byte>(distCount, 0);

                    for (int i = 0; i < distCount; i++)
                    {
                        int x = p1.X + (int)(stepX * i);
                        int y = p1.Y + (int)(stepY * i);
                        dist[i] = src.GetValue(x, y);
                    }
                }
            }
            // The field is assigned whenever new samples or an earlier vector exist. A zero-length
            // line after an earlier cut therefore replaces that cut instead of keeping it.
            if (dist != null || this.dist != null)
                this.dist = (Vector<byte>)dist;
        }

        /// <summary>
        /// Clamps each coordinate into [0, size - 1], with GetSize(1) bounding X and GetSize(2)
        /// bounding Y. Example with sizes 640 and 480: (-5, 700) becomes (0, 479).
        /// </summary>
        private Point CheckPoint(Point p)
        {
            int maxX = src.GetSize(1);
            int maxY = src.GetSize(2);

            if (p.X < 0)
                p.X = 0;
            if (p.X >= maxX)
                p.X = maxX - 1;

            if (p.Y < 0)
                p.Y = 0;
            if (p.Y >= maxY)
                p.Y = maxY - 1;

            return p;
        }

        protected override void InitVisualization(NodeVisualization nVis)
        {
            srcIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 0));
            p1IP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 10));
            p2IP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 11));

            cutOP.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 1));
        }

        public override void Work(TokenSet ts)
        {
            TokenState state = ts.MinTokenState;
            // Any state other than NotSet goes on to sampling. The output then carries that
            // minimum state with the set's stream and index.
            switch (state)
            {
                case TokenState.NotSet:
                    cutOP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
                    break;
                default:
                    src = ts[srcIP].GetValue<IMDO<byte>>(null);
                    if (src != null)
                    {
                        p1 = ts[p1IP].GetValue(DEF_POINT1);
                        p2 = ts[p2IP].GetValue(DEF_POINT2);
                        BuildDist();
                        cutOP.UpdateToken(dist, state, ts.StreamOfSet, ts.IndexOfSet);
                    }
                    else
                        cutOP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
                    break;
            }
        }
    }
}
