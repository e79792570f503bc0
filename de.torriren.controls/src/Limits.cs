/*
 * Pairs a low and a high float bound; Span is High minus Low, negative when reversed.
 */
namespace de.torriren.controls
{
  internal struct Limits
  {
    public float Low;
    public float High;
    public Limits(float low, float high)
    {
      Low = low;
      High = high;
    }

    public float Span { get { return High - Low; } }
  }

}
