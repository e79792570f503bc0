/*
 * Holds one BitDepth and pushes it to every port data-type provider it has created. Each provider
 * property creates its provider on first access with the current precision and registers it. Later
 * Precision changes are forwarded to all registered providers, while setting the same value again
 * does nothing. OnRestore and OnStore persist the value under the "precision" key, and OnStore
 * writes it only when it differs from DEF_PRECISION. CreatePrecisionControl returns a control
 * bound to this manager that fills its parent.
 */
using System;
using System.Windows.Forms;

using System.Collections.Generic;

using SoltaNor.Core;
using SoltaNor.Model;

using SoltaNor.Types.Imaging;
using SoltaNor.Types.Base;

using SoltaNor.Persistence;

namespace SoltaNor.Lib.Imaging {
    public class VariablePrecisionManager : IVariablePrecisionUnit {
        #region IVariablePrecisionUnit Member

        /// <summary>
        /// Starts at BitDepth's default value until it is set or restored.
        /// </summary>
        private BitDepth precision;

        public BitDepth Precision {
            get {
                return precision;
            }
            set {
                // An unchanged value returns early, so providers are not pushed the same depth
                // again.
                if(value == precision){ return;}
                precision = value;

                // Reaches only the providers already created through the properties below.
                foreach(var unit in provider) {
                    unit.Precision = precision;
                }
            }
        }

        #endregion

        /// <summary>
        /// Filled lazily by the provider properties. The null checks there mean each provider is
        /// added at most once.
        /// </summary>
        private readonly List<IVariablePrecisionUnit> provider = new List<IVariablePrecisionUnit>();

        #region properties needed for providers
        private PrecisionARGBInPortDataTypeProvider argbIpProv;
        private PrecisionRGBInPortDataTypeProvider rgbIpProv;
        private PrecisionMatrixInPortDataTypeProvider mIpProv;

        private PrecisionARGBOutPortDataTypeProvider argbOpProv;
        private PrecisionRGBOutPortDataTypeProvider rgbOpProv;
        private PrecisionMatrixOutPortDataTypeProvider mOpProv;
        #endregion

        public const BitDepth DEF_PRECISION = BitDepth.Low8Bit;

        #region VariablePrecision persistence handling
        /// <summary>
        /// Handle restoring VariablePrecision State
        /// </summary>
        public void OnRestore(IPropertyReader pr) {
            // DEF_PRECISION is the fallback when the key is absent. Assigning through Precision
            // also updates any providers that already exist.
            this.Precision = pr.ReadPropertyAsEnum<BitDepth>("precision", DEF_PRECISION);
        }

        /// <summary>
        /// Handle storing VariablePrecision State
        /// </summary>
        public void OnStore(IPropertyWriter pw) {
            // The default is not written, and on restore the fallback reproduces it.
            if(this.Precision != DEF_PRECISION) {
                pw.WritePropertyEnum("precision", this.Precision);
            }
        }
        #endregion

        #region create Control with Properties
        public Control CreatePrecisionControl() {
            return new NodePrecisionControl(this) { Dock = DockStyle.Fill };
        }
        #endregion

        #region VariablePrecisionManager Port DataType Providers
        public IInPortDataTypeProvider ARGBInPortProvider {
            get {
                if(argbIpProv == null) {
                    // The initializer copies the current precision, so a provider created after a
                    // change starts in sync; the list entry keeps it updated afterwards.
                    argbIpProv = new PrecisionARGBInPortDataTypeProvider() { Precision = precision }; 
                    provider.Add(argbIpProv);
                }
                return argbIpProv;
            }
        }

        public IInPortDataTypeProvider RGBInPortProvider {
            get {
                if(rgbIpProv == null) {
                    rgbIpProv = new PrecisionRGBInPortDataTypeProvider() { Precision = precision };
                    provider.Add(rgbIpProv);
                }
                return rgbIpProv;
            }
        }

        public IInPortDataTypeProvider MatrixInPortProvider {
            get {
                if(mIpProv == null) {
                    mIpProv = new PrecisionMatrixInPortDataTypeProvider() { Precision = precision };
                    provider.Add(mIpProv);
                }
                return mIpProv;
            }
        }

        public IOutPortDataTypeProvider ARGBOutPortProvider {
            get {
                if(argbOpProv == null) {
                    argbOpProv = new PrecisionARGBOutPortDataTypeProvider() { Precision = precision };
                    provider.Add(argbOpProv);
                }
                return argbOpProv;
            }
        }

        public IOutPortDataTypeProvider RGBOutPortProvider {
            get {
                if(rgbOpProv == null) {
                    rgbOpProv = new PrecisionRGBOutPortDataTypeProvider() { Precision = precision };
                    provider.Add(rgbOpProv);
                }
                return rgbOpProv;
            }
        }

        public IOutPortDataTypeProvider MatrixOutPortProvider {
            get {
                if(mOpProv == null) {
                    mOpProv = new PrecisionMatrixOutPortDataTypeProvider() { Precision = precision };
                    provider.Add(mOpProv);
                }
                return mOpProv;
            }
        }
        #endregion
    }
}
