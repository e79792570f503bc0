/*
 * Turns a float size token into a 2D Gaussian kernel, built by
 * GaussianDistribution.BuildSingleKernel2D and wrapped in a Matrix<float>. The output token keeps
 * the size token's state, stream and index.
 */
using System;
using System.Linq;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Types.Base;
using SoltaNor.Tools.Mathematics;

namespace SoltaNor.Lib.Imaging.Filter
{
    /// <summary>
    /// This node generates a Gaussian kernel (blur) for the image processing
    /// context.
    /// </summary>
    [ResourceNodeInfo("Imaging_Filter")]
    public class NGaussianBlurKernel : VisualNode
    {
        #region Constants

        /// <summary>
        /// Default written to the size port and used as the fallback when its value is read.
        /// </summary>
        const float DEF_SIZE = 1;

        #endregion // Constants

        #region Ports

        readonly InPort sizeIP;
        readonly OutPort kernelOP;

        #endregion // Ports

        #region Constructor

        public NGaussianBlurKernel()
            : base(true, false)
        {
            sizeIP = new InPort(this, "size", typeof(float));
            kernelOP = new OutPort(this, "kernel", typeof(Matrix<float>));

            AttachExtension(new InPortPersistenceExt());
        }

        #endregion // Constructor

        #region INode methods

        public override void OnInitPortDefaults()
        {
            base.OnInitPortDefaults();
            
            sizeIP.UpdateToken(new Token(DEF_SIZE));
        }

        /// <summary>
        /// Builds the Gaussian kernel for the size given.
        /// </summary>
        public override void Work(TokenSet ts)
        {            
            var sToken = ts[sizeIP];
            // An unset or null size produces an unset kernel token on the same stream and index,
            // rather than a kernel built from the default.
            if (sToken.State == TokenState.NotSet || sToken.Value == null)
            {
                kernelOP.UpdateTokenNotSet(sToken.Stream, sToken.Index);
                return;
            }

            float kernelSize = sToken.GetValue(DEF_SIZE);
            // The input's state, stream and index are copied so downstream nodes can match this
            // kernel to the size token that produced it.
            kernelOP.UpdateToken(new Token(new Matrix<float>(
                    GaussianDistribution.BuildSingleKernel2D(kernelSize)),
                    sToken.State, sToken.Stream, sToken.Index));
        }

        #endregion // INode methods
    }
}
