namespace SoltaNor.Types.Base
{
    /// <summary>
    /// Provides an interface for all DN's struct matrices with 2 dimensions.
    /// </summary>
    public interface IMatrix : IFixSizeStruct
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
        /// <returns>
        /// The value at the specified position (might be null).
        /// </returns>
        object GetValueAsObject(int x, int y);
    }
}
