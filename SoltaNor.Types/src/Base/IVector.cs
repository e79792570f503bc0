namespace SoltaNor.Types.Base
{
    /// <summary>
    /// Provides an interface for all DN's struct vectors with 1 dimension.
    /// </summary>
    public interface IVector : IFixSizeStruct
    {
        /// <summary>
        /// Gets the length of the vector.
        /// </summary>
        int Length { get; }
        
        /// <summary>
        /// Gets the value at the specified position.
        /// </summary>
        /// <param name="index">
        /// The vector position,
        /// must be equal to or larger than 0 and smaller than
        /// or equal to Length-1.
        /// </param>
        /// <returns>
        /// The value at the specified position (might be null).
        /// </returns>
        object GetValueAsObject(int index);
    }

    /// <summary>
    /// Typed access to the vector; index must lie in 0 to Length-1 like the untyped accessor.
    /// </summary>
    public interface IVector<T> : IVector, IFixSizeStruct
    {
        /// <summary>
        /// Same index range as GetValueAsObject.
        /// </summary>
        T GetValue(int index);
    }
}
