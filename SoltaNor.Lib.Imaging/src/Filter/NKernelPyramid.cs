using System;
using System.Linq;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Types.Base;
using SoltaNor.Types.Imaging;

namespace SoltaNor.Lib.Imaging.Filter
{
    /// <summary>
    /// This node generates a kernel pyramid. It is useful for projections and
    /// some other filters where kernels needs to be dynamically changed.
    /// </summary>
    [ResourceNodeInfo("Imaging_Filter")]
	class NKernelPyramid : VisualNode
	{
		#region Constants

		/// <summary>
		/// Same default as the cache size in NDynamicProjection.
		/// </summary>
		const int DEF_CACHESIZE = 257;

		#endregion // Constants

		#region Ports

		readonly InPort kernelIP, cacheSizeIP;
		readonly OutPort pyramidOP;

		#endregion // Ports

		#region Constructor

		public NKernelPyramid()
			: base(true, false)
		{
			kernelIP = new InPort(this, "kernel", typeof(Matrix<float>));
			cacheSizeIP = new InPort(this, "cacheSize", typeof(int)) { IsMandatory = false };
			pyramidOP = new OutPort(this, "pyramid", typeof(KernelPyramid));

			AttachExtension(new InPortPersistenceExt());
		}

		#endregion // Constructor

		#region INode methods

        /// <summary>
        /// Builds the kernel pyramid from the kernel given.
        /// </summary>
        public override void Work(TokenSet ts)
        {
            var kToken = ts[kernelIP];
            // A NotSet or null kernel is forwarded as NotSet on the same stream and index, and no
            // pyramid is built.
            if (kToken.State == TokenState.NotSet || kToken.Value == null)
            {
                pyramidOP.UpdateTokenNotSet(kToken.Stream, kToken.Index);
                return;
            }

            // The kernel port accepts only Matrix<float>, so the direct cast matches it.
            var m = (Matrix<float>)kToken.Value;
            // Negative cache sizes are clamped to 0 before building.
            int cacheSize = Math.Max(0,
                    ts[cacheSizeIP].GetValue(DEF_CACHESIZE));

            // The pyramid token keeps the kernel token's state, stream and index.
            pyramidOP.UpdateToken(new Token(
                    new KernelPyramid(m, cacheSize), kToken.State,
                    kToken.Stream, kToken.Index));
        }

		#endregion // INode methods
	}
}
