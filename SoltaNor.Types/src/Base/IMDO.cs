using System;

namespace SoltaNor.Types.Base
{
    /// <summary>
    /// Provides an interface for all DN's multidimensional objects
    /// which may have up to arbitrary high numbers of dimensions.
    /// </summary>
    public interface IMDO
    {
        /// <summary>
        /// Gets the number of dimensions of the MDO.
        /// </summary>
        int DimensionCount { get; }

        /// <summary>
        /// Gets the number of entries in the given dimension.
        /// </summary>
        /// <param name="dimension">
        /// The dimension to get the entry count from.
        /// </param>
        /// <returns>
        /// The number of entries in the given dimension.
        /// </returns>
        int GetSize(int dimension);

        /// <summary>
        /// Gets the value at the given position.
        /// </summary>
        /// <param name="addr">
        /// The address in the MDO.
        /// The index of each dimension must be given, starting
        /// with the first dimension ending with the last.
        /// The array size must be equal to <see cref="DimensionCount"/>.
        /// All entries must be equal to or greater than zero and
        /// smaller than or equal to the size of the respective dimension - 1.
        /// </param>
        /// <returns>
        /// The value at the given position.
        /// Might be null (<see cref="Nullable"/>).
        /// </returns>
        object GetValueAsObject(params int[] addr);
    }

    /// <summary>
    /// Typed access; GetValue takes the same address rules as GetValueAsObject.
    /// </summary>
    public interface IMDO<T> : IMDO
    {
        T GetValue(params int[] addr);
    }
}
