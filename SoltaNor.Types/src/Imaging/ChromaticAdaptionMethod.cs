namespace SoltaNor.Types.Imaging
{
    /// <summary>
    /// Lists some well known chromatic adaption methods, i.e.
    /// transformations to convert between different illuminants.
    /// </summary>
    /// <since version="1.0" />
    public enum ChromaticAdaptionMethod
    {
        /// <summary>
        /// Numbered from 0; XYZ_Scaling is the default value of the enum.
        /// </summary>
        XYZ_Scaling = 0,
        Bradford,
        VonKries
    }
}
