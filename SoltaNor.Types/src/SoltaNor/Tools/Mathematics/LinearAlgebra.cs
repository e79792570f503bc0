using System;

namespace SoltaNor.Tools.Mathematics
{
    /// <summary>
    /// Small dense matrix helpers on rectangular arrays indexed [row, column].
    /// </summary>
    public static class LinearAlgebra
    {
        /// <summary>
        /// Calculates the determinant of the given square matrix.
        /// This routine is only defined for 2x2 and 3x3 matrices
        /// and will throw an exception on other sizes.
        /// </summary>
        /// <since version="1.0" />
        public static float Det(float[,] m)
        {
            // Either dimension equal to 2 selects the 2x2 formula, so a 2x3 or 3x2 matrix is
            // treated as its top-left 2x2 block and no square check is made.
            if (m.GetLength(0) == 2 || m.GetLength(1) == 2)
            {
                return
                    m[0, 0] * m[1, 1] -
                    m[0, 1] * m[1, 0];
            }
            else if (m.GetLength(0) == 3 || m.GetLength(1) == 3)
            {
                // Rule of Sarrus; a 3xN or Nx3 array with fewer than 3 entries in the other
                // dimension throws IndexOutOfRangeException.
                return
                    m[0, 0] * m[1, 1] * m[2, 2] +
                    m[0, 1] * m[1, 2] * m[2, 0] +
                    m[0, 2] * m[1, 0] * m[2, 1] -
                    m[0, 2] * m[1, 1] * m[2, 0] -
                    m[0, 1] * m[1, 0] * m[2, 2] -
                    m[0, 0] * m[1, 2] * m[2, 1];
            }
            else
                throw new NotSupportedException("Currently only 2x2 and 3x3 square matrices are supported.");
        }

        /// <summary>
        /// Calculates the determinant of the given square matrix.
        /// This routine is only defined for 2x2 and 3x3 matrices
        /// and will throw an exception on other sizes.
        /// </summary>
        /// <since version="1.0" />
        public static double Det(double[,] m)
        {
            if (m.GetLength(0) == 2 || m.GetLength(1) == 2)
            {
                return
                    m[0, 0] * m[1, 1] -
                    m[0, 1] * m[1, 0];
            }
            else if (m.GetLength(0) == 3 || m.GetLength(1) == 3)
            {
                return
                    m[0, 0] * m[1, 1] * m[2, 2] +
                    m[0, 1] * m[1, 2] * m[2, 0] +
                    m[0, 2] * m[1, 0] * m[2, 1] -
                    m[0, 2] * m[1, 1] * m[2, 0] -
                    m[0, 1] * m[1, 0] * m[2, 2] -
                    m[0, 0] * m[1, 2] * m[2, 1];
            }
            else
                throw new NotSupportedException("Currently only 2x2 and 3x3 square matrices are supported.");
        }

        /// <summary>
        /// Calculates the determinant of a 2x2 matrix given as four values.
        /// </summary>
        /// <since version="1.0" />
        private static float Det(float m11, float m12, float m21, float m22)
        {
            // Arguments are in row order: (a, b, c, d) gives a*d - b*c for the matrix [[a, b], [c,
            // d]].
            return
                m11 * m22 -
                m12 * m21;
        }

        /// <summary>
        /// Calculates the determinant of a 2x2 matrix given as four values.
        /// </summary>
        /// <since version="1.0" />
        private static double Det(double m11, double m12, double m21, double m22)
        {
            return
                m11 * m22 -
                m12 * m21;
        }

        /// <summary>
        /// Calculates the inverse of a 2x2 or 3x3 matrix.
        /// </summary>
        /// <since version="1.0" />
        public static float[,] Invert(float[,] m)
        {
            // Det throws NotSupportedException for sizes other than 2 and 3 before any further
            // work.
            float det = (float)Det(m);
            // Computed before the check; a zero determinant yields infinity here, but the check
            // below throws before it is used.
            float idet = 1.0f / det;

            // invalid matrix check
            if (Math.Abs(det) < float.Epsilon)
            {
                throw new ArgumentException("The given matrix is not invertible (det(M)=0).");
            }

            // 2x2 matrix invert
            if (m.GetLength(0) == 2 || m.GetLength(1) == 2)
            {
                // https://mathworld.wolfram.com/MatrixInverse.html
                float[,] n = new float[2, 2]
                {
                    {  m[1, 1]*idet, -m[0, 1]*idet },
                    { -m[1, 0]*idet,  m[0, 0]*idet }
                };
                return n;
            }

            // 3x3 matrix invert
            else if (m.GetLength(0) == 3 || m.GetLength(1) == 3)
            {
                // https://mathworld.wolfram.com/MatrixInverse.html
                float[,] n = new float[3, 3]
                {
                    { Det(m[1, 1], m[1, 2], m[2, 1], m[2, 2])*idet, Det(m[0, 2], m[0, 1], m[2, 2], m[2, 1])*idet, Det(m[0, 1], m[0, 2], m[1, 1], m[1, 2])*idet },
                    { Det(m[1, 2], m[1, 0], m[2, 2], m[2, 0])*idet, Det(m[0, 0], m[0, 2], m[2, 0], m[2, 2])*idet, Det(m[0, 2], m[0, 0], m[1, 2], m[1, 0])*idet },
                    { Det(m[1, 0], m[1, 1], m[2, 0], m[2, 1])*idet, Det(m[0, 1], m[0, 0], m[2, 1], m[2, 0])*idet, Det(m[0, 0], m[0, 1], m[1, 0], m[1, 1])*idet },
                };
                return n;
            }
            else
                throw new NotSupportedException("Currently only 2x2 and 3x3 square matrices are supported.");
        }

        /// <summary>
        /// Calculates the inverse of a 2x2 or 3x3 matrix.
        /// </summary>
        /// <since version="1.0" />
        public static double[,] Invert(double[,] m)
        {
            double det = Det(m);
            double idet = 1.0 / det;

            // invalid matrix check
            if (Math.Abs(det) < float.Epsilon)
            {
                throw new ArgumentException("The given matrix is not invertible (det(M)=0).");
            }

            // 2x2 matrix invert
            if (m.GetLength(0) == 2 || m.GetLength(1) == 2)
            {
                // https://mathworld.wolfram.com/MatrixInverse.html
                double[,] n = new double[2, 2]
                {
                    {  m[1, 1]*idet, -m[0, 1]*idet },
                    { -m[1, 0]*idet,  m[0, 0]*idet }
                };
                return n;
            }

            // 3x3 matrix invert
            else if (m.GetLength(0) == 3 || m.GetLength(1) == 3)
            {
                // https://mathworld.wolfram.com/MatrixInverse.html
                double[,] n = new double[3, 3]
                {
                    { Det(m[1, 1], m[1, 2], m[2, 1], m[2, 2])*idet, Det(m[0, 2], m[0, 1], m[2, 2], m[2, 1])*idet, Det(m[0, 1], m[0, 2], m[1, 1], m[1, 2])*idet },
                    { Det(m[1, 2], m[1, 0], m[2, 2], m[2, 0])*idet, Det(m[0, 0], m[0, 2], m[2, 0], m[2, 2])*idet, Det(m[0, 2], m[0, 0], m[1, 2], m[1, 0])*idet },
                    { Det(m[1, 0], m[1, 1], m[2, 0], m[2, 1])*idet, Det(m[0, 1], m[0, 0], m[2, 1], m[2, 0])*idet, Det(m[0, 0], m[0, 1], m[1, 0], m[1, 1])*idet },
                };
                return n;
            }
            else
                throw new NotSupportedException("Currently only 2x2 and 3x3 square matrices are supported.");
        }

        /// <summary>
        /// Multiplies a matrix m with a vector v as M*v.
        /// The width of M must be equal to the length of v.
        /// </summary>
        /// <since version="1.0" />
        public static float[] Multiply(float[,] m, float[] v)
        {
            if (m == null)
                throw new ArgumentNullException("m");
            if (v == null)
                throw new ArgumentNullException("v");

            // M*v: result length is the row count of m; v must match the column count. Zero rows
            // gives an empty result.
            int wv = v.Length;
            int hr = m.GetLength(0);

            if (m.GetLength(1) != wv)
                throw new ArgumentException("The width of the matrix must be equal to the length of the vector.");

            float[] r = new float[hr];

            // Iterate matrix height/return vector:
            for (int ir = 0; ir < hr; ir++)
            {
                // Iterate src vector: (== m.GetLength(1))
                for (int iv = 0; iv < wv; iv++)
                {
                    // Relies on new arrays being zeroed so the sum can accumulate in place.
                    r[ir] += m[ir, iv] * v[iv];
                }
            }

            return r;
        }

        /// <summary>
        /// Multiplies a matrix m with a vector v as M*v.
        /// The width of M must be equal to the length of v.
        /// </summary>
        /// <since version="1.0" />
        public static double[] Multiply(double[,] m, double[] v)
        {
            if (m == null)
                throw new ArgumentNullException("m");
            if (v == null)
                throw new ArgumentNullException("v");

            int wv = v.Length;
            int hr = m.GetLength(0);

            if (m.GetLength(1) != wv)
                throw new ArgumentException("The width of the matrix must be equal to the length of the vector.");

            double[] r = new double[hr];

            // Iterate matrix height/return vector:
            for (int ir = 0; ir < hr; ir++)
            {
                // Iterate src vector: (== m.GetLength(1))
                for (int iv = 0; iv < wv; iv++)
                {
                    r[ir] += m[ir, iv] * v[iv];
                }
            }

            return r;
        }

        /// <summary>
        /// Multiplies a vector v with a matrix m as v*M.
        /// The length of v must be equal to the height of M.
        /// </summary>
        /// <since version="1.0" />
        public static float[] Multiply(float[] v, float[,] m)
        {
            if (v == null)
                throw new ArgumentNullException("v");
            if (m == null)
                throw new ArgumentNullException("m");

            int wv = v.GetLength(0);
            int wr = m.GetLength(1);

            // v*M: v must match the row count of m and the result length is the column count, so
            // this equals the transpose of m times v.
            if (m.GetLength(0) != wv)
                throw new ArgumentException("The height of the matrix must be equal to the length of the vector.");

            float[] r = new float[wr];

            // Iterate dest vector/matrix width:
            for (int ir = 0; ir < wr; ir++)
            {
                // Iterate src vector/matrix height:
                for (int iv = 0; iv < wv; iv++)
                {
                    r[ir] += m[iv, ir] * v[iv];
                }
            }

            return r;
        }

        /// <summary>
        /// Multiplies a vector v with a matrix m as v*M.
        /// The length of v must be equal to the height of M.
        /// </summary>
        /// <since version="1.0" />
        public static double[] Multiply(double[] v, double[,] m)
        {
            if (v == null)
                throw new ArgumentNullException("v");
            if (m == null)
                throw new ArgumentNullException("m");

            int wv = v.GetLength(0);
            int wr = m.GetLength(1);

            if (m.GetLength(0) != wv)
                throw new ArgumentException("The height of the matrix must be equal to the length of the vector.");

            double[] r = new double[wr];

            // Iterate dest vector/matrix width:
            for (int ir = 0; ir < wr; ir++)
            {
                // Iterate src vector/matrix height:
                for (int iv = 0; iv < wv; iv++)
                {
                    r[ir] += m[iv, ir] * v[iv];
                }
            }

            return r;
        }

        /// <summary>
        /// Multiplies two matrices as M(a)*M(b).
        /// </summary>
        /// <since version="1.0" />
        public static float[,] Multiply(float[,] a, float[,] b)
        {
            if (a == null)
                throw new ArgumentNullException("a");
            if (b == null)
                throw new ArgumentNullException("b");

            // Result is ra x rb, the rows of a by the columns of b; a 2x3 times 3x4 gives 2x4.
            int ra = a.GetLength(0);
            int rb = b.GetLength(1);

            int wa = a.GetLength(1);

            // The inner dimensions must agree: columns of a equal rows of b.
            if (b.GetLength(0) != wa)
                throw new ArgumentException("The dimensions of a and b are incompatible.");

            float[,] r = new float[ra, rb];

            for (int x = 0; x < ra; x++)
            {
                for (int y = 0; y < rb; y++)
                {
                    for (int i = 0; i < wa; i++)
                    {
                        r[x, y] += a[x, i] * b[i, y];
                    }
                }
            }

            return r;
        }

        /// <summary>
        /// Multiplies two matrices as M(a)*M(b).
        /// </summary>
        /// <since version="1.0" />
        public static double[,] Multiply(double[,] a, double[,] b)
        {
            if (a == null)
                throw new ArgumentNullException("a");
            if (b == null)
                throw new ArgumentNullException("b");

            int ra = a.GetLength(0);
            int rb = b.GetLength(1);

            int wa = a.GetLength(1);

            if (b.GetLength(0) != wa)
                throw new ArgumentException("The dimensions of a and b are incompatible.");

            double[,] r = new double[ra, rb];

            for (int x = 0; x < ra; x++)
            {
                for (int y = 0; y < rb; y++)
                {
                    for (int i = 0; i < wa; i++)
                    {
                        r[x, y] += a[x, i] * b[i, y];
                    }
                }
            }

            return r;
        }

        /// <summary>
        /// Multiplies two matrices of equal size element by element.
        /// </summary>
        /// <since version="1.0" />
        public static float[,] MultiplyPointwise(float[,] a, float[,] b)
        {
            if (a == null)
                throw new ArgumentNullException("a");
            if (b == null)
                throw new ArgumentNullException("b");

            int ra = a.GetLength(0);
            int wa = a.GetLength(1);

            // Both dimensions must match exactly; no broadcasting.
            if (b.GetLength(0) != ra || b.GetLength(1) != wa)
                throw new ArgumentException("Matrix dimensions must agree.");

            float[,] r = new float[ra, wa];

            for (int y = 0; y < ra; y++)
            {
                for (int x = 0; x < wa; x++)
                {
                    r[y, x] = a[y, x] * b[y, x];
                }
            }

            return r;
        }

        /// <summary>
        /// Multiplies two matrices of equal size element by element.
        /// </summary>
        /// <since version="1.0" />
        public static double[,] MultiplyPointwise(double[,] a, double[,] b)
        {
            if (a == null)
                throw new ArgumentNullException("a");
            if (b == null)
                throw new ArgumentNullException("b");

            int ra = a.GetLength(0);
            int wa = a.GetLength(1);

            if (b.GetLength(0) != ra || b.GetLength(1) != wa)
                throw new ArgumentException("Matrix dimensions must agree.");

            double[,] r = new double[ra, wa];

            for (int y = 0; y < ra; y++)
            {
                for (int x = 0; x < wa; x++)
                {
                    r[y, x] = a[y, x] * b[y, x];
                }
            }

            return r;
        }
    }
}
