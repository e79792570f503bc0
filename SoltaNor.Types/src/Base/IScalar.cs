namespace SoltaNor.Types.Base
{
    /// <summary>
    /// Provides an interface for all DN's fix sized scalar data types.
    /// </summary>
    /// <since version="1.0" />
    public interface IScalar : IFixSizeStruct
    {
        /// <summary>
        /// Returns the scalar boxed; value types are boxed on each call.
        /// </summary>
        object GetValueAsObject();
    }
}
