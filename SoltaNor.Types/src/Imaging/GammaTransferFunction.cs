namespace SoltaNor.Types.Imaging
{
    /// <summary>
    /// Defines a function delegate for gamma to linear transformation.
    /// The function is expected to accept values in value interval [0; 1]
    /// and return values also in this interval.
    /// </summary>
    /// <since version="1.0" />
    public delegate float GammaTransferFunction(float v);
}
