/*
 * Image output settings in which zero values are replaced by defaults and every getter clamps its
 * value to a fixed range.
 */
namespace SoltaNor.Ext.Remoting.Model
{
	using System;

	public class ImageParameter
	{
		public float S { get; set; }

		public float M { get; set; }

		public int Q { get; set; }

		public bool Bg { get; set; }

		/// <summary>
		/// Zero means unset, giving S=1, M=16 and Q=80, so an explicit zero is not kept.
		/// </summary>
		public void ApplyDefaults()
		{
			if (S == 0)
				S = 1f;
			if (M == 0)
				M = 16;
			if (Q == 0)
				Q = 80;
		}

		public float GetScale()
		{
			// For example, S=250 gives 100 and S=0.001 gives 0.01.
			return Math.Max(0.01f, Math.Min(100, S));
		}

		public float GetMargin()
		{
			return Math.Max(0, Math.Min(1000, M));
		}

		public int GetQuality()
		{
			return Math.Max(1, Math.Min(100, Q));
		}

		public bool GetWithBackground()
		{
			return Bg;
		}

		public override string ToString()
		{
			return String.Format(
				"Image Parameter: Scale={0} Margin={1} Quality={2} WithBackground={3}",
				GetScale(), GetMargin(), GetQuality(), GetWithBackground());
		}
	}
}
