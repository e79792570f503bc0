namespace SoltaNor.Types.Base
{
    /// <summary>
    /// Provides an interface for all DN's struct matrices with 3 dimensions.
    /// </summary>
    public interface IMatrix3D : IFixSizeStruct
    {
        /// <summary>
        /// Gets the width of the combined scalar field.
        /// </summary>
        int Width { get; }

        /// <summary>
        /// Gets the height of the combined scalar field.
        /// </summary>
        int Height { get; }

        /// <summary>
        /// Gets the depth of the combined scalar field.
        /// </summary>
        int Depth { get; }

        /// <summary>
        /// Gets the value at the specified position.
        /// </summary>
        /// <param name="x">
        /// The x value of the requested point.
        /// Must be equal to or larger than 0 and smaller than
        /// or equal to Width-1.
        /// </param>
        /// <param name="y">
        /// The y value of the requested point.
        /// Must be equal to or larger than 0 and smaller than
        /// or equal to Height-1.
        /// </param>
        /// <param name="z">
        /// The z value of the requested point.
        /// Must be equal to or larger than 0 and smaller than
        /// or equal to Depth-1.
        /// </param>
        /// <returns>
        /// The value at the specified position (might be null).
        /// </returns>
        object GetValueAsObject(int x, int y, int z);
    }

    /// <summary>
    /// Typed access with the same index ranges as GetValueAsObject.
    /// </summary>
    public interface IMatrix3D<T> : IMatrix3D, IFixSizeStruct
    {
        T GetValue(int x, int y, int z);
    }
}
