using System.Linq;

using SoltaNor.Tools.Mathematics;
using SoltaNor.Types.Base;

namespace SoltaNor.Types.Imaging
{
	/// <summary>
	/// Skalierung eines Kernels mit Normalisierung und Caching
	/// </summary>
	public class KernelPyramid
	{
		/// <summary>
		/// Original Kernel
		/// </summary>
		private readonly Matrix<float> origin;
		/// <summary>
		/// Kernel der Größe 1x1
		/// </summary>
		private readonly float[,] one;
		/// <summary>
		/// Cache der skalierten Kernel (Liste der verwendeten)
		/// </summary>
		private readonly float[][,] cache;
		/// <summary>
		/// Normalisierung der gecachten Kernel
		/// </summary>
		private readonly KernelNormalization[] cacheNorm;
		/// <summary>
		/// Anzahl der zu cachenden Kernel.
		/// Liegt der Wert im Bereich [0, 1] so wird Cache[(int)(Value * (CacheSize - 1))] verwendet
		/// </summary>
		private readonly int cacheSize;

		/// <summary>
		/// Kernel für die Skalierung konfigurieren
		/// </summary>
		public KernelPyramid(Matrix<float> kernel, int cacheSize)
		{
			// The original is kept as a reference, so later changes to the passed matrix also
			// change what GetKernel returns for scale >= 1.
			this.origin = kernel;
			// Sum of All / Size(kernel) = Durchschnittswert je Kernelzelle
			float avg = kernel.Sum(v => v.Sum()) / ((float)kernel.Width * kernel.Height); // Wird im Kernel = 1x1 Pixel als Wert verwendet falls mit der Pixel-Value multipliziert wird
			this.one = new float[,] { { avg } };
			this.cacheSize = cacheSize;
			// A cacheSize of 0 gives an empty array, and GetKernel then rebuilds on every call
			// without touching it.
			this.cache = new float[cacheSize][,];
			this.cacheNorm = new KernelNormalization[cacheSize];
		}
		/// <summary>
		/// Genormter Kernel
		/// </summary>
		/// <param name="scale">Skalierung im Bereich [0, 1]</param>
		/// <param name="norm">Normalisierung des skalierten Kernel</param>
		public float[,] GetKernel(float scale, KernelNormalization norm = KernelNormalization.None)
		{
			// Scales at or below 0 give the 1x1 kernel and those at or above 1 give the original,
			// both without normalisation.
			if (scale <= 0)
				return this.one;
			else if (scale >= 1)
				return this.origin;
			// With cacheSize 10 and scale 0.55 the index is (int)(0.55 * 9) = 4, so nearby scales
			// share one cache slot.
			int id = GetCacheIndex(scale);
			// A cached kernel is returned only if it was built with the requested norm; otherwise
			// the slot is rebuilt.
			if (this.cacheSize == 0 || this.cache[id] == null || this.cacheNorm[id] != norm)
				return BuildKernel(id, scale, norm);
			return this.cache[id];
		}
		/// <summary>
		/// Cache-Index
		/// </summary>
		private int GetCacheIndex(float scale)
		{
			return (int)(scale * (this.cacheSize - 1));
		}
		/// <summary>
		/// Normalisierter Kernel
		/// </summary>
		private float[,] BuildKernel(int id, float scale, KernelNormalization norm)
		{
			// Neue Kernel-Matrix (automatisch mit 0 initialisiert)
			int newWidth = (int)(this.origin.Width * scale), newHeight = (int)(this.origin.Height * scale);
			// Halfsize
			int hNewWidth = newWidth / 2, hNewHeight = newHeight / 2;
			// Max-Width, Max-Height
			int mWidth = this.origin.Width / 2, mHeight = this.origin.Height / 2;
			// "Divisions By Zero" vermeiden
			if (newWidth <= 1 || newHeight <= 1)
				return this.one;
			// A new float array is zero-filled; every cell is overwritten below.
			float[,] kernel = new float[newWidth, newHeight];
			// Skalierung
			float invScale = 1 / scale;
			float min = float.MaxValue, max = float.MinValue, sum = 0F;
			for (int x = 0; x < newWidth; x++)
			{
				// Nearest-neighbour sampling from the centre: with an original width of 9 and
				// scale 0.5, new x 0 maps to (int)(-2 * 2) + 4 = 0.
				int oldX = (int)((x - hNewWidth) * invScale) + mWidth;
				for (int y = 0; y < newHeight; y++)
				{
					int oldY = (int)((y - hNewHeight) * invScale) + mHeight;

					// Wert übertragen
					float value = this.origin[oldX, oldY];
					kernel[x, y] = value;
					// Normalisierungsdaten sammeln
					max = System.Math.Max(max, value);
					min = System.Math.Min(min, value);
					sum += value;
				}
			}
			// Normalisieren
			float offset = 0F, scaleValue = 1F;
			bool skip = false;
			// Max divides by the largest value, Dynamic maps the range [min, max] onto [0, 1],
			// and Sum scales by the reciprocal of the total.
			switch (norm)
			{
				case KernelNormalization.None:
					skip = true;
					break;
				case KernelNormalization.Max:
					offset = 0F;
					scaleValue = 1 / max;
					break;
				case KernelNormalization.Dynamic:
					scaleValue = 1 / (max - min);
					offset = -min * scaleValue;
					break;
				case KernelNormalization.Sum:
					offset = 0F;
					scaleValue = 1 / sum;
					break;
			}
			if (!skip)
				for (int x = 0; x < newWidth; x++)
					for (int y = 0; y < newHeight; y++)
						kernel[x, y] = kernel[x, y] * scaleValue + offset;
			// Cache
			if (this.cacheSize > 0)
			{
				this.cache[id] = kernel;
				this.cacheNorm[id] = norm;
			}
			return kernel;
		}
	}
}
