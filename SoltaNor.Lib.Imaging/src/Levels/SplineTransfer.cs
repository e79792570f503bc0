/*
 * Builds a natural cubic spline through points added with AddPoint and evaluates it at any x.
 * BuildQubicParameter sorts the points by X, solves a tridiagonal system for each interior point's
 * quadratic coefficient, and derives the remaining coefficients segment by segment. GetValue then
 * picks the segment that holds x and evaluates its cubic. BuildQubicParameter must run after the
 * last point is added, because points added later take effect only when it runs again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra.Double;
using System.Drawing;

namespace SoltaNor.Lib.Imaging.Levels
{
    /// <summary>
    /// Eine Spline-Transfer-Funktion, welche auf Basis von zulässigen Stützpunkten rechnet.
    /// </summary>
    class SplineTransfer
    {
        /// <summary>
        /// Coefficients of one segment, evaluated as A·t³ + B·t² + C·t + D with t = x − X0; D is
        /// the point's Y, so each segment passes through its left point.
        /// </summary>
        struct PartParams
        {
            public double X0, A, B, C, D;
        }

        public ICollection<PointF> Points { get; private set; }
        public IEnumerable<PointF> OrderdPoints
        {
            get { return Points.OrderBy(p => p.X); }
        }
        /// <summary>
        /// Number of segments, one less than the number of points; it stays 0 until
        /// BuildQubicParameter runs, so GetValue before that throws ArgumentOutOfRangeException for
        /// segment -1.
        /// </summary>
        int n;
        /// <summary>
        /// One entry per point; the last entry only supplies X0, D and B to the segment before it.
        /// </summary>
        PartParams[] p;

        /// <summary>
        /// Erzeugt eine neue Instanz der kubischen Spline Interpolationsfunktion.
        /// </summary>
        public SplineTransfer()
        {
            Points = new List<PointF>();
        }

        /// <summary>
        /// Fügt einen neuen Stützpunkt zur Liste hinzu.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public void AddPoint(float x, float y)
        {
            Points.Add(new PointF(x, y));
        }

        /// <summary>
        /// Berechnet die benötigten Parameter für die Splinefunktion.
        /// </summary>
        public void BuildQubicParameter()
        {
            #region Konstante definieren
            // The copy is sorted, so adjacent entries bound each segment and equal X values end up
            // next to each other.
            PointF[] pnts = OrderdPoints.ToArray();
            n = pnts.Length - 1;
            p = new PartParams[n + 1];
            // There is one unknown B per interior point; both end points keep B = 0 from the
            // default struct, which gives a natural spline with zero curvature at the ends.
            DenseMatrix A = new DenseMatrix(n - 1, n - 1);
            DenseVector vector = new DenseVector(n - 1);
            #endregion

            #region Berechnung der Randbedingungen
            for (int i = 0; i <= n; i++)
            {
                #region Prüfung der Parameter
                // A float difference below float.Epsilon can only be zero, so only exactly equal X
                // values are rejected; they would give a segment width of zero and a division by
                // zero below.
                if (i > 0 && Math.Abs(pnts[i - 1].X - pnts[i].X) < float.Epsilon)
                {
                    throw new InvalidOperationException("Mindestens zwei Stützpunkte haben den gleichen X-Wert.");
                }
                #endregion

                #region X- und Y-Werte kopieren
                p[i].X0 = pnts[i].X;
                p[i].D = pnts[i].Y;
                #endregion

                #region B-Parameter berechnen
                if (i >= 1 && i <= n - 1)
                {
                    if (i > 1)
                    {
                        A[i - 1, i - 2] = pnts[i].X - pnts[i - 1].X;
                    }

                    // Row i-1 reads h(i-1)·B(i-1) + 2·(h(i-1)+h(i))·B(i) + h(i)·B(i+1) = right
                    // side, with h the segment widths; terms for an end point are left out because
                    // its B is 0. Example (0,0),(1,1),(2,0): the single row is 4·B1 = 3·((0−1)/1 −
                    // (1−0)/1) = −6, so B1 = −1.5.
                    A[i - 1, i - 1] = 2 * (pnts[i + 1].X - pnts[i - 1].X);

                    if (i < n - 1)
                    {
                        A[i - 1, i] = pnts[i + 1].X - pnts[i].X;
                    }

                    vector[i - 1] = 3 * ((pnts[i + 1].Y - pnts[i].Y) / (pnts[i + 1].X - pnts[i].X)
                            - (pnts[i].Y - pnts[i - 1].Y) / (pnts[i].X - pnts[i - 1].X));
                }
                #endregion
            }
            #endregion

            #region Lösung
            var decomp = A.QR();

            var solution = decomp.Solve(vector);
            for (int i = 1; i < n; i++)
            {
                p[i].B = solution[i - 1];
            }
            #endregion

            #region Berechnung der restlichen Parameter
            for (int i = 0; i < n; i++)
            {
                double dx = p[i + 1].X0 - p[i].X0;
                double db = p[i + 1].B - p[i].B;
                double dd = p[i + 1].D - p[i].D;

                // A and C follow from B at both ends so that the segment meets the next point; C
                // equals dd/dx − dx·(2·B(i)+B(i+1))/3. In the example segment 0 gets A = −0.5 and
                // C = 1.5, and at t = 1 it gives −0.5 + 1.5 = 1, the middle point's Y.
                p[i].A = db / (3 * dx);
                p[i].C = dd / dx - db * dx / 3 - p[i].B * dx;
            }
            #endregion
        }

        /// <summary>
        /// Gibt den Stützwert an einer bestimmten Stelle im Teilpolynom zurück.
        /// </summary>
        /// <param name="part">Die Nummer des Teilpolynoms.</param>
        /// <param name="x">Der Stützwert.</param>
        /// <returns></returns>
        private double GetPartialValue(int part, double x)
        {
            if (part < 0 || part >= n)
            {
                throw new ArgumentOutOfRangeException("part");
            }

            PartParams param = p[part];
            // Coefficients are relative to the segment's left X, so x is shifted before
            // evaluating.
            x -= param.X0;

            return param.A * Math.Pow(x, 3) + param.B * Math.Pow(x,2) + param.C * x + param.D;
        }

        /// <summary>
        /// Gibt den Stützwert an einer bestimmten Stelle zurück.
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public double GetValue(double x)
        {
            // Linear scan for the first segment whose right end lies beyond x; x below the first
            // point falls into segment 0, and x exactly on an inner point starts the next segment.
            for(int i=0; i < n; i++)
            {
                if(x < p[i+1].X0)
                {
                    return GetPartialValue(i, x);
                }
            }

            // An x at or past the last point is extrapolated with the last segment's cubic.
            return GetPartialValue(n-1, x);
        }
    }
}
