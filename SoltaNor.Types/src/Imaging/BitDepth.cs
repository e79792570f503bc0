namespace SoltaNor.Types.Imaging
{
    /// <summary>
    /// Specifies a data type for pixel data of digital images.
    /// </summary>
    /// <since version="1.0" />
    public enum BitDepth
    {
        /// <summary>
        /// Each pixel color channel will be represented by an unsigned 8 bit integer.
        /// </summary>
        /// <since version="1.0" />
        Low8Bit,

        /// <summary>
        /// Each pixel color channel will be represented by an unsigned 16 bit integer.
        /// </summary>
        /// <since version="1.0" />
        Mid16Bit,

        /// <summary>
        /// Each pixel color channel will be represented by a 32 bit floating point.
        /// </summary>
        /// <since version="1.0" />
        High32BitFloat,
    }
}
