using System;
using System.Linq;
using SoltaNor.Tools.Mathematics;

namespace SoltaNor.Types.Imaging
{
    /// <summary>
    /// Adaptiert XYZ-Koordinaten von einem Weißpunkt zum anderem.
    /// </summary>
    public class ChromaticAdaption
    {
        private readonly float[,] m;

        /// <summary>
        /// Builds one 3 × 3 matrix M⁻¹ · S · M, where M is the chosen cone-response matrix and S
        /// scales each cone response by the ratio of the target to the source white point.
        /// </summary>
        public ChromaticAdaption(ChromaticAdaptionMethod method, Whitepoint from, Whitepoint to)
        {
            float[,] methodMatrix;
            switch (method)
            {
                case ChromaticAdaptionMethod.XYZ_Scaling:
                    // With the identity, the adaption becomes a plain per-component scaling of X,
                    // Y and Z.
                    methodMatrix = new float[,] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };
                    break;
                case ChromaticAdaptionMethod.Bradford:
                    methodMatrix = new float[,] { { 0.8951f, 0.2664f, -0.1614f }, { -0.7502f, 1.7135f, 0.0367f }, { 0.0389f, -0.0685f, 1.0296f } };
                    break;
                case ChromaticAdaptionMethod.VonKries:
                    methodMatrix = new float[,] { { 0.40024f, 0.7076f, -0.08081f }, { -0.2263f, 1.16532f, 0.0457f }, { 0, 0, 0.91822f } };
                    break;
                default:
                    throw new ArgumentOutOfRangeException("method");
            }

            // umkehrbare Matrix
            float[,] methodInverted = LinearAlgebra.Invert(methodMatrix);

            float[] t1 = LinearAlgebra.Multiply(methodMatrix, from.Value.ToVector());
            float[] t2 = LinearAlgebra.Multiply(methodMatrix, to.Value.ToVector());

            float[,] scale = new float[3, 3];
            // Diagonal entries only; the other entries stay 0. A source white-point component that
            // maps to 0 here makes the division infinite or NaN.
            scale[0, 0] = t2[0] / t1[0];
            scale[1, 1] = t2[1] / t1[1];
            scale[2, 2] = t2[2] / t1[2];

            // Precomputed once so Apply needs a single matrix-vector product per colour.
            m = LinearAlgebra.Multiply(LinearAlgebra.Multiply(methodInverted, scale), methodMatrix);
        }


        /// <summary>
        /// Wendet die chromatische Adaption auf die XYZ-Koordinate (eingefroren mit dem Weißpunkt, von dem aus adaptiert wurde) an
        /// und gibt die neue XYZ-Koordinate (eingefroren mit dem Weißpunkt, zu dem adaptiert wurde) zurück.
        /// </summary>
        public ColorValue_XYZ Apply(ColorValue_XYZ v)
        {
            return new ColorValue_XYZ(LinearAlgebra.Multiply(m, v.ToVector()));
        }

    }
}
