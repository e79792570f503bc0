namespace SoltaNor.Types.Base
{
    /// <summary>
    /// Provides an interface for all DN's struct matrices with 2 dimensions.
    /// </summary>
    public interface IMatrix<T> : IMatrix, IFixSizeStruct
    {
        /// <summary>
        /// Typed access with the same index ranges as the non-generic GetValueAsObject.
        /// </summary>
        T GetValue(int x, int y);
    }
}
