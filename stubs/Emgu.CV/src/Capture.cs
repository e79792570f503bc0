// Stand-in for Emgu CV 2 (Emgu.CV.dll): ICapture and Capture. A camera is a device this stand-in does
// not reach: it opens none and every query returns null, as Emgu does when no frame can be grabbed.
using Emgu.CV.Structure;

namespace Emgu.CV
{
    public interface ICapture
    {
        Image<Bgr, byte> QuerySmallFrame();
    }

    public class Capture : ICapture
    {
        private readonly int camIndex;

        public Capture(int camIndex)
        {
            this.camIndex = camIndex;
        }

        /// <summary>The next frame at half size, or null when none was grabbed (always, here).</summary>
        public Image<Bgr, byte> QuerySmallFrame()
        {
            return null;
        }
    }
}
