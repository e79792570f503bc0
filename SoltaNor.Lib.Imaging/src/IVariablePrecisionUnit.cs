/*
 * Contract for objects whose working bit depth can be read and changed.
 */
using SoltaNor.Types.Imaging;

namespace SoltaNor.Lib.Imaging {
    public interface IVariablePrecisionUnit {
        BitDepth Precision {
            get;
            set;
        }
    }
}
