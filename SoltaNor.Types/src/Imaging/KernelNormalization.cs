namespace SoltaNor.Types.Imaging
{
    /// <summary>
    /// Defines which normalization to apply to a kernel in the context
    /// of convolutional image filtering operations.
    /// </summary>
    /// <since version="1.0" />
    public enum KernelNormalization
    {
        /// <summary>
        /// No normalization is applied. The sum of the entire kernel
        /// may be unity or even negative.
        /// </summary>
        None,

        /// <summary>
        /// The kernel is normalized so that the maximum abs value has the value 1.
        /// </summary>
        Max,

        /// <summary>
        /// The kernel is normalized dynamically based on the source image
        /// values. Highlight clipping is avoided by darkening tiny areas grayish
        /// or if shadows are already below black point, such areas will be brightened.
        /// </summary>
        Dynamic,

        /// <summary>
        /// The kernel is normalized so that its overall sum has the value 1.
        /// </summary>
        Sum,
    }
}
