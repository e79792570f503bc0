namespace SoltaNor.Types.Imaging
{
    /// <summary>
    /// Defines a transfer function input type and return type, to be used
    /// for functions which decode a value to linear, or encode from linear.
    /// </summary>
    /// <param name="v">
    /// An encoded or linear value.
    /// </param>
    /// <returns>
    /// A linearized or encoded value.
    /// </returns>
    /// <since version="1.0" />
    public delegate double TransferFunction(double v);
}
