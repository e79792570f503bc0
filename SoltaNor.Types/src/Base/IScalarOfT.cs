namespace SoltaNor.Types.Base
{
    /// <summary>
    /// Provides a generic interface for all DN's fix sized scalar data types.
    /// </summary>
    /// <since version="1.0" />
    public interface IScalar<T> : IScalar, IFixSizeStruct
    {
        /// <summary>
        /// Gets the value from the scalar.
        /// </summary>
        /// <since version="1.0" />
        /// <returns>
        /// The value of the scalar.
        /// </returns>
        T GetValue();
    }
}
