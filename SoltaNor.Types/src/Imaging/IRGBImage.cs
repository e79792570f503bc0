namespace SoltaNor.Types.Imaging
{
    /// <summary>
    /// Defines an interface for a rectangular array of interleaved RGB
    /// image pixels given in an RGB color space.
    /// </summary>
    /// <since version="1.0" />
    public interface IRGBImage
    {
        /// <summary>
        /// Gets the image width in pixels.
        /// </summary>
        /// <since version="1.0" />
        int Width { get; }

        /// <summary>
        /// Gets the image height in pixels.
        /// </summary>
        /// <since version="1.0" />
        int Height { get; }

        /// <summary>
        /// Initializes the image with the given size in pixels.
        /// </summary>
        void Initialize(int width, int height);

        /// <summary>
        /// Gets a value indicating whether the image has been correctly initialized.
        /// </summary>
        /// <since version="1.0" />
        bool IsInitialized { get; }

        /// <summary>
        /// Sets or gets the image color at the given position.
        /// </summary>
        /// <since version="1.0" />
        ColorValue_RGB this[int x, int y] { get; set; }
    }
}
