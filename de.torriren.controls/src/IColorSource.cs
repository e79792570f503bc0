/*
 * Maps a float value to a color, either as a Color or packed into an integer.
 */
using System.Drawing;

namespace de.torriren.controls
{
    public interface IColorSource
    {
        void SetColorUInt32(float v, out uint target);

        void SetColorInt32(float v, out int target);

        Color GetColor(float v);

        bool Invert { get; set; }

        IColorSource AdaptMinMax(float currentMin, float currentMax);
    }
}
