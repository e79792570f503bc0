/*
 * Holds histogram bin counts, a pixel total and a value range; Span gives Maximum minus Minimum.
 */
namespace de.torriren.controls
{
  internal class IntegerHistogram
  {
    public int[] Numbers { get; set; }
    public long PixelCount { get; set; }
    public float Minimum { get; set; }
    public float Maximum { get; set; }

    public float Span
    {
      get { return Maximum - Minimum; }
    }
  }
}
