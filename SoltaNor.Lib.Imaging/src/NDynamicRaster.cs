/*
 * Resamples an 8-bit image onto a grid whose spacing varies with a density image. Each source
 * pixel moves to a target cell, each target cell takes the average of the values that land in it,
 * and cells that receive nothing stay 0. Target coordinates are running sums of density along rows
 * for x and along columns for y, scaled by densityFactor. An IDensityFunction on the input
 * replaces that mapping when present. The node implements IDensityFunction itself and publishes
 * either the incoming function or itself on outDensityFunction. TransferPosition and the Min/Max
 * properties read fields that only Work, SetDimensions and the Build methods fill.
 */
using System;
using System.Drawing;

using SoltaNor.Core;
using SoltaNor.Ext.Visual;

using SoltaNor.Types.Base;

namespace SoltaNor.Lib.Imaging
{
    [ResourceNodeInfo("Imaging")]
    public class NDynamicRaster : VisualNode, IDensityFunction
    {
        private const double DEF_DENSITY_FACTOR = 1;
        private const bool DEF_CENTER = true;

        private readonly InPort sourceIP;
        private readonly InPort densityIP;
        private readonly InPort densityFactorIP;
        private readonly InPort densityFunctionIP;
        private readonly OutPort resultOP;
        private readonly OutPort densityFunctionOP;

        private readonly InPort centerIP;
        
        /// <summary>
        /// srcW/srcH hold the size actually read from the source, and trgW/trgH the size of the
        /// result grid. SetDimensions sets all four on every Work call.
        /// </summary>
        private int srcW = 0;
        private int srcH = 0;
        private int trgW = 0;
        private int trgH = 0;

        private bool center = false;
        private double densityFactor = DEF_DENSITY_FACTOR;
        private IDensityFunction densityFunction;

        /// <summary>
        /// These hold the target x and y for each source pixel, built from the density image. When
        /// a density function is supplied they are not rebuilt and keep their last values.
        /// </summary>
        private Matrix<int> xTransfer;
        private Matrix<int> yTransfer;

        /// <summary>
        /// These hold the range of the final running sum per row (x) or column (y) from the last
        /// Build call. The max values end one past the largest sum.
        /// </summary>
        private int minX;
        private int maxX;
        private int minY;
        private int maxY;

        public NDynamicRaster()
            : base(true, false)
        {
            sourceIP = new InPort(this, "source", typeof(Matrix<byte>));
            densityIP = new InPort(this, "densityImage", typeof(Matrix<byte>));

            centerIP = new InPort(this, "center", typeof(bool));
            centerIP.IsMandatory = false;

            densityFactorIP = new InPort(this, "densityFactor", typeof(double));
            densityFactorIP.IsMandatory = false;

            densityFunctionIP = new InPort(this, "inDensityFunction", typeof(IDensityFunction));
            densityFunctionIP.IsMandatory = false;

            resultOP = new OutPort(this, "result", typeof(Matrix<byte>));
            densityFunctionOP = new OutPort(this, "outDensityFunction", typeof(IDensityFunction));

            IsSynchronizationModeChangeable = true;
            RegisterStreamInPorts(sourceIP, densityIP, densityFunctionIP);
            AttachExtension(new InPortPersistenceExt());
        }

        public override void OnInitPortDefaults()
        {
            base.OnInitPortDefaults();

            densityFactorIP.UpdateToken(new Token(DEF_DENSITY_FACTOR));
            centerIP.UpdateToken(new Token(DEF_CENTER));
        }

        protected override void InitVisualization(NodeVisualization nVis)
        {
            sourceIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 0));
            densityIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 1));

            centerIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 10));
            densityFactorIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 11));
            densityFunctionIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 12));

            resultOP.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 1));
            densityFunctionOP.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 2));
        }

        public override void Work(TokenSet ts)
        {
            // The density and function inputs are left out of the minimum state, so state comes
            // from the source and the scalar ports. The mapping input that is actually used is
            // folded in later, before publishing.
            ts.ExcludeFromMinMaxCalculation(densityIP.Name, densityFunctionIP.Name);
            TokenState state = ts.MinTokenState;

            Token sourceToken = ts[sourceIP];
            Matrix<byte> source = sourceToken.GetValue<Matrix<byte>>();

            Token densityToken = ts[densityIP];
            Matrix<byte> density = densityToken.GetValue<Matrix<byte>>();

            Token densityFunctionToken = ts[densityFunctionIP];
            densityFunction = densityFunctionToken.GetValue<IDensityFunction>();

            // A missing factor or center token falls back to 1 and true.
            densityFactor = ts[densityFactorIP].GetValue(DEF_DENSITY_FACTOR);
            center = ts[centerIP].GetValue(DEF_CENTER);

            // This runs before the null checks, so a missing source leaves srcW, srcH, trgW and
            // trgH all at 0.
            SetDimensions(source, density);

            // If the source is null, or neither a density image nor a function is present, no
            // output token is updated in this call.
            if (source != null)
                if (density != null || densityFunction != null)
                {
                    byte[,] sourceM = (byte[,])source;

                    // A supplied density function takes precedence, and the density image is then
                    // not used for positions.
                    if (densityFunction == null)
                    {
                        xTransfer = BuildXPositionMatrix(density);
                        yTransfer = BuildYPositionMatrix(density);
                    }

                    // Accumulators are int, so sums of many byte values cannot wrap as a byte
                    // would.
                    Matrix<int> newValsM = new Matrix<int>(trgW, trgH, 0);
                    Matrix<int> newCountsM = new Matrix<int>(trgW, trgH, 0);

                    int[,] newValsMM = (int[,])newValsM;
                    int[,] newCountsMM = (int[,])newCountsM;

                    for (int y = 0; y < srcH; y++)
                        for (int x = 0; x < srcW; x++)
                        {
                            Point p = TransferPosition(x, y);

                            // Target positions can fall outside the grid through centering or an
                            // external function; those pixels are dropped.
                            if (p.X >= 0 && p.X < newValsM.Width && p.Y >= 0 && p.Y < newValsM.Height)
                            {
                                newValsMM[p.X, p.Y] += sourceM[x, y];
                                newCountsMM[p.X, p.Y]++;
                            }
                        }

                    Matrix<byte> resultM = new Matrix<byte>(trgW, trgH, 0);
                    byte[,] resultMM = (byte[,])resultM;

                    // Example: source values 10, 20 and 60 landing in one cell give 90 / 3 = 30.
                    // Integer division truncates, and cells with count 0 stay 0.
                    for (int y = 0; y < trgH; y++)
                        for (int x = 0; x < trgW; x++)
                            if (newCountsMM[x, y] > 0)
                                resultMM[x, y] = (byte)(newValsMM[x, y] / newCountsMM[x, y]);

                    if (densityFunction != null)
                    {
                        // The published state is the lower of the node state and the state of the
                        // mapping input that was used.
                        state = Token.Min(state, densityFunctionIP.CurrentTokenState);
                        densityFunctionOP.UpdateToken(densityFunction, state, densityFunctionToken.Stream, densityFunctionToken.Index);
                    }
                    else
                    {
                        state = Token.Min(state, densityIP.CurrentTokenState);
                        // The node publishes itself as the mapping. Its answers come from the
                        // transfer matrices and stay as they are until the next Work call rebuilds
                        // them.
                        densityFunctionOP.UpdateToken(this, state, densityToken.Stream, densityToken.Index);
                    }
                    resultOP.UpdateToken(resultM, state, sourceToken.Stream, sourceToken.Index);
                }
        }

        /// <summary>
        /// Walks each row left to right, adding density / 255 * densityFactor, and stores the
        /// truncated running sum as the pixel's target x. Example with factor 1: densities 255,
        /// 128, 255 give sums 1.0, about 1.50 and about 2.50, so the x positions are 1, 1 and 2.
        /// minX and maxX track the end sum of each row, and maxX is then raised by one.
        /// </summary>
        private Matrix<int> BuildXPositionMatrix(Matrix<byte> den)
        {
            byte[,] denM = (byte[,])den;

            Matrix<int> newPosM = new Matrix<int>(srcW, srcH, 0);
            int[,] newPosMM = (int[,])newPosM;

            minX = int.MaxValue;
            maxX = 0;

            for (int y = 0; y < srcH; y++)
            {
                double nPosD = 0;

                for (int x = 0; x < srcW; x++)
                {
                    byte val = denM[x, y];
                    double valD = ((double)val / 255) * densityFactor;

                    nPosD = nPosD + valD;
                    newPosMM[x, y] = (int)nPosD;
                }

                int xPos = (int)nPosD;
                if (xPos > maxX)
                    maxX = xPos;
                if (xPos < minX)
                    minX = xPos;
            }
            maxX++;
            return newPosM;
        }

        /// <summary>
        /// Mirrors BuildXPositionMatrix, walking down each column instead of along each row.
        /// </summary>
        private Matrix<int> BuildYPositionMatrix(Matrix<byte> den)
        {
            byte[,] denM = (byte[,])den;

            Matrix<int> newPosM = new Matrix<int>(srcW, srcH, 0);
            int[,] newPosMM = (int[,])newPosM;

            minY = int.MaxValue;
            maxY = 0;

            for (int x = 0; x < srcW; x++)
            {
                double nPosD = 0;

                for (int y = 0; y < srcH; y++)
                {
                    byte val = denM[x, y];
                    double valD = ((double)val / 255) * densityFactor;

                    nPosD = nPosD + valD;
                    newPosMM[x, y] = (int)nPosD;
                }

                int yPos = (int)nPosD;
                if (yPos > maxY)
                    maxY = yPos;
                if (yPos < minY)
                    minY = yPos;
            }
            maxY++;
            return newPosM;
        }

        /// <summary>
        /// Using the smaller of the source and density sizes keeps density indexes inside both
        /// matrices. The target size is the source size times densityFactor, rounded up; a width of
        /// 100 at factor 1.5 gives 150.
        /// </summary>
        private void SetDimensions(IMatrix<byte> source, IMatrix<byte> density)
        {
            if (source != null)
                if (density != null)
                {
                    srcW = Math.Min(source.Width, density.Width);
                    srcH = Math.Min(source.Height, density.Height);
                }
                else
                {
                    srcW = source.Width;
                    srcH = source.Height;
                }
            else
            {
                srcW = 0;
                srcH = 0;
            }

            trgW = (int)Math.Ceiling(srcW * densityFactor);
            trgH = (int)Math.Ceiling(srcH * densityFactor);
        }

        /// <summary>
        /// With a density function the call is delegated entirely, and center is ignored. Otherwise
        /// it reads the transfer matrices, which must already cover (x, y). Centering shifts by
        /// half the width left unused at the row's last pixel: trgW 150 with a row ending at 90
        /// shifts by 30, and y is shifted the same way per column.
        /// </summary>
        public Point TransferPosition(int x, int y)
        {
            if (densityFunction != null)
                return densityFunction.TransferPosition(x, y);

            int xPos = xTransfer[x, y];
            int yPos = yTransfer[x, y];
            if (center)
            {
                xPos += (trgW - xTransfer[srcW - 1, y]) / 2;
                yPos += (trgH - yTransfer[x, srcH - 1]) / 2;
            }
            return new Point(xPos, yPos);
        }

        /// <summary>
        /// Each bound comes from the incoming function when one is set. Otherwise it is the value
        /// stored by the last Build call.
        /// </summary>
        public int MinX
        {
            get { return densityFunction != null ? densityFunction.MinX : minX; }
        }

        public int MaxX
        {
            get { return densityFunction != null ? densityFunction.MaxX : maxX; }
        }

        public int MinY
        {
            get { return densityFunction != null ? densityFunction.MinY : minY; }
        }

        public int MaxY
        {
            get { return densityFunction != null ? densityFunction.MaxY : maxY; }
        }
    }
}
