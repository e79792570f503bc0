/*
 * Builds a square Laplacian of Gaussian kernel from one size value, as a node with a float input
 * and a float-matrix output. Work reads the size token, passes it to LaplacianOfGaussKernel and
 * sends the kernel out with the token's state, stream and index. A missing size sends a not-set
 * token instead.
 */
using System;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Model;
using SoltaNor.Types.Base;

namespace SoltaNor.Lib.Imaging.Filter
{
    /// <summary>
    /// Calculates a two dimensional Laplacian of Gaussian (LoG) kernel.
    /// </summary>
    [ResourceNodeInfo("Imaging_Filter")]
    public class NLaplacianOfGaussKernel : VisualNode
    {
        private const float DEF_SIZE = 1f;

        private readonly InPort sizeIP;
        private readonly OutPort kernelOP;

        public NLaplacianOfGaussKernel()
            : base(true, false)
        {
            sizeIP = new InPort(this, "size", typeof(float));
            kernelOP = new OutPort(this, "kernel", typeof(Matrix<float>));

            AttachExtension(new InPortPersistenceExt());
        }

        public override void OnInitPortDefaults()
        {
            base.OnInitPortDefaults();

            sizeIP.UpdateToken(new Token(DEF_SIZE));
        }

        public override void Work(TokenSet ts)
        {
            // size
            var tSize = ts[sizeIP];
            // An unset token and a set token with a null value both stop here, so no kernel is
            // built without a size.
            if (tSize.State == TokenState.NotSet || tSize.Value == null)
            {
                kernelOP.UpdateTokenNotSet(tSize.Stream, tSize.Index);
                return;
            }

            var s = tSize.GetValue(DEF_SIZE);

            kernelOP.UpdateToken(new Token(new Matrix<float>(LaplacianOfGaussKernel(s)), tSize.State, tSize.Stream, tSize.Index));
        }

        // ReSharper disable once FunctionComplexityOverflow
        private static float[,] LaplacianOfGaussKernel(float s)
        {
            // Sizes of zero or below are rejected; sigma would then be zero and the scale factor
            // would divide by zero.
            if (s <= 0.0)
                throw new ArgumentOutOfRangeException("s");

            var sigma = s * 0.5; //Hack to get an s value that behaves similar to the Gaussian kernel
            // The kernel reaches three sigma from the centre: s = 1 gives sigma 0.5, limit
            // ceil(1.5) = 2 and a 5 by 5 kernel.
            var limit = (int)Math.Ceiling(sigma * 3.0);
            var size = limit * 2 + 1;

            var kernel = new float[size, size];
            for (var i = 0; i < size; i++)
            {
                var x = i - limit;
                for (var j = 0; j < size; j++)
                {
                    var y = j - limit;
                    var dist = x * x + y * y;
                    // With z = -r²/(2σ²), the value (1+z)e^z/(πσ⁴) is positive at the centre
                    // (16/π, about 5.09, for sigma 0.5) and negative wherever x²+y² exceeds 2σ².
                    var z = -dist / (2.0 * Math.Pow(sigma, 2.0));
                    var result = (float)(1.0 / (Math.PI * Math.Pow(sigma, 4.0)) * (1.0 + z) * Math.Exp(z));
                    kernel[i, j] = result;
                }
            }
            return kernel;
        }
    }
}
