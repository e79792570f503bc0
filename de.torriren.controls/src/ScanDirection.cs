using System.Linq;

namespace de.torriren.controls
{
    /// <summary>
    /// Device to determin the scan direction of a dimension (row or column) of a matrix.
    /// </summary>
    public enum ScanDirection
    {
        /// <summary>
        /// Indicates increasing values from the first element to the last element of a dimension.
        /// </summary>
        NearFar,

        /// <summary>
        /// Indicates increasing values from the last element to the first element of a dimension.
        /// </summary>
        FarNear
    }
}
