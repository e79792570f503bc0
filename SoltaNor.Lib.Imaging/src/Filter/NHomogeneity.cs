/*
 * Measures how much each pixel differs from its neighbourhood and writes the result into an image
 * of the same size and type. In normal mode each result pixel is the mean absolute difference
 * between the centre and the window values. In binary mode it is full scale when every window
 * value equals the centre, and 0 otherwise. Work checks the token state and dispatches on pixel
 * type to one of three CalculateResult overloads. These run columns in parallel with Parallel.For,
 * and each column writes only its own result entries.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Types.Base;

namespace SoltaNor.Lib.Imaging.Filter
{
	/// <summary>
	/// This is a standard homogeneity filter.
	/// </summary>
	[ResourceNodeInfo("Imaging_Filter")]
	public class NHomogeneity : VisualNode
	{
		#region Constants

		/// <summary>
		/// A radius of 1 gives a window of columns x-1 to x and rows y-1 to y, because the upper
		/// bounds below are exclusive.
		/// </summary>
		const int DEF_RADIUS = 1;
		const bool DEF_BINARY = false;

		#endregion // Constants

		#region Ports

		readonly InPort radiusIP, binaryIP, srcIP;
		readonly OutPort resOP;

		#endregion // Ports

		#region Constructor

		public NHomogeneity()
			: base(true, false)
		{
			radiusIP = new InPort(this, "radius", typeof(int)) { IsMandatory = false };
			binaryIP = new InPort(this, "binary", typeof(bool)) { IsMandatory = false };
			srcIP = new InPort(this, "source",
				typeof(Matrix<byte>), typeof(Matrix<ushort>), typeof(Matrix<float>));
			resOP = new OutPort(this, "result", srcIP);

			AttachExtension(new InPortPersistenceExt());
		}

		#endregion // Constructor

		#region INode methods

		public override void OnInitPortDefaults()
		{
			base.OnInitPortDefaults();
			
			radiusIP.UpdateToken(new Token(DEF_RADIUS));
			binaryIP.UpdateToken(new Token(DEF_BINARY));
		}

		protected override void InitVisualization(NodeVisualization nVis)
		{
			srcIP.AttachExtension(
				new PortVisualization(PortOrientation.LEFT, 0));
			radiusIP.AttachExtension(
				new PortVisualization(PortOrientation.LEFT, 10));
			binaryIP.AttachExtension(
				new PortVisualization(PortOrientation.LEFT, 11));
		}

		public override void Work(TokenSet ts)
		{
			// The lowest state across all input tokens decides whether anything is computed, so an
			// unset input on any port gives an unset result.
			var tokenState = ts.MinTokenState;
			var sToken = ts[srcIP];
			if (tokenState != TokenState.NotSet)
			{
				// token is OK

				// get information
				int radius = ts[radiusIP].GetValue(DEF_RADIUS);
				bool binary = ts[binaryIP].GetValue(DEF_BINARY);
				// When this is null, none of the branches below runs and the result port is left
				// without an update.
				object pixelData = sToken.Value;

				// apply filter
				if(pixelData != null)
				{
					// The runtime type and the port's SupportedDataType must both match. A value
					// matching neither produces a null result token on the source's stream and
					// index.
					if (pixelData is Matrix<float> &&
						srcIP.SupportedDataType == typeof(Matrix<float>))
						resOP.UpdateToken(CalculateResult(
								(Matrix<float>)pixelData, radius, binary),
								tokenState, sToken.Stream, sToken.Index);
					else
					if (pixelData is Matrix<ushort> &&
						srcIP.SupportedDataType == typeof(Matrix<ushort>))
						resOP.UpdateToken(CalculateResult(
								(Matrix<ushort>)pixelData, radius, binary),
								tokenState, sToken.Stream, sToken.Index);
					else
					if (pixelData is Matrix<byte> &&
						srcIP.SupportedDataType == typeof(Matrix<byte>))
						resOP.UpdateToken(CalculateResult(
								(Matrix<byte>)pixelData, radius, binary),
								tokenState, sToken.Stream, sToken.Index);
					else
						resOP.UpdateToken(null, sToken.Stream, sToken.Index);
				}
			}
			else
			{
				// token needs update
				resOP.UpdateTokenNotSet(sToken.Stream, sToken.Index);
			}
		}

		#endregion // INode methods

		#region Calculations

		static Matrix<byte> CalculateResult(Matrix<byte> source, int radius, bool binary)
		{
			// extract basic information
			int width = source.Width, height = source.Height;

			// allocate results
			var res = new Matrix<byte>(width, height, 0);

			// get type-casted collections
			var pRes = (byte[,])res;
			var pSrc = (byte[,])source;

			// copy and calculate
			if(binary)
			{
				// Each iteration owns one column x: it reads anywhere in pSrc but writes only
				// pRes[x, y], so the parallel tasks never write the same entry.
				Parallel.For(0, width, x =>
				{
					for (int y = 0; y < height; y++)
						pRes[x, y] = CalculatePixelBinary(pSrc,
							width, height, x, y, radius);
				});
			}
			else
			{
				Parallel.For(0, width, x =>
				{
					for (int y = 0; y < height; y++)
					{
						byte d = CalculatePixel(pSrc, width, height, x, y, radius);
						pRes[x, y] = d;
					}
				});
			}

			return res;
		}

		/// <summary>
		/// The window is x1 to x2-1 by y1 to y2-1, clipped at the image edge, and the sum is
		/// divided by the number of cells. For example, with radius 1 at (5,5) there are 4 cells.
		/// If the centre is 10 and the other three are 14, 6 and 10, the sum is 0+4+4+0 = 8 and the
		/// result is 2.
		/// </summary>
		static byte CalculatePixel(byte[,] src, int w, int h, int x, int y, int radius)
		{
			// get current color
			float curr = src[x, y];

			// accumulate variation
			float dLoc = 0;

			// collect data
			int x1 = Math.Max(x - radius, 0), x2 = Math.Min(x + radius, w);
			int y1 = Math.Max(y - radius, 0), y2 = Math.Min(y + radius, h);
			// The centre itself lies in the window: it adds 0 to the sum but still counts in norm.
			for(int lx = x1; lx < x2; lx++)
				for (int ly = y1; ly < y2; ly++)
					dLoc += Math.Abs(curr - src[lx, ly]);

			// compute final result
			int norm = (x2 - x1) * (y2 - y1);
			// The mean cannot exceed 255, so the cast fits; it drops the fractional part (2.75
			// becomes 2).
			return (byte)(dLoc / norm);
		}

		/// <summary>
		/// Returns 255 only if every value in the same window equals the centre. The first mismatch
		/// stops the scan.
		/// </summary>
		static byte CalculatePixelBinary(byte[,] src, int w, int h, int x, int y, int radius)
		{
			// get current color
			byte curr = src[x, y];

			// accumulate variation
			bool accum = true;

			// collect data
			int x1 = Math.Max(x - radius, 0), x2 = Math.Min(x + radius, w);
			int y1 = Math.Max(y - radius, 0), y2 = Math.Min(y + radius, h);
			for (int lx = x1; lx < x2; lx++)
			{
				for (int ly = y1; ly < y2; ly++)
					if (src[lx, ly] != curr)
					{
						accum = false;
						break;
					}
				// Break leaves only the inner loop, so this second break ends the outer loop once
				// a mismatch is found.
				if (!accum) break;
			}

			return accum ? (byte)255 : (byte)0;
		}

		static Matrix<ushort> CalculateResult(Matrix<ushort> source, int radius,
			bool binary)
		{
			// extract basic information
			int width = source.Width, height = source.Height;

			// allocate results
			var res = new Matrix<ushort>(width, height, 0);

			// get type-casted collections
			var pRes = (ushort[,])res;
			var pSrc = (ushort[,])source;

			// copy and calculate
			if (binary)
			{
				Parallel.For(0, width, x =>
				{
					for (int y = 0; y < height; y++)
						pRes[x, y] = CalculatePixelBinary(pSrc,
							width, height, x, y, radius);
				});
			}
			else
			{
				// Same column-parallel split as the 8-bit version.
				Parallel.For(0, width, x =>
				{
					for (int y = 0; y < height; y++)
					{
						ushort d = CalculatePixel(pSrc, width, height, x, y, radius);
						pRes[x, y] = d;
					}
				});
			}

			return res;
		}

		static ushort CalculatePixel(ushort[,] src, int w, int h, int x, int y, int radius)
		{
			// get current color
			float curr = src[x, y];

			// accumulate variation
			float dLoc = 0;

			// collect data
			int x1 = Math.Max(x - radius, 0), x2 = Math.Min(x + radius, w);
			int y1 = Math.Max(y - radius, 0), y2 = Math.Min(y + radius, h);
			for (int lx = x1; lx < x2; lx++)
				for (int ly = y1; ly < y2; ly++)
					dLoc += Math.Abs(curr - src[lx, ly]);

			// compute final result
			int norm = (x2 - x1) * (y2 - y1);
			// The mean difference is at most 65535, so the cast fits, with the fraction dropped.
			return (ushort)(dLoc / norm);
		}

		static ushort CalculatePixelBinary(ushort[,] src, int w, int h, int x, int y, int radius)
		{
			// get current color
			ushort curr = src[x, y];

			// accumulate variation
			bool accum = true;

			// collect data
			int x1 = Math.Max(x - radius, 0), x2 = Math.Min(x + radius, w);
			int y1 = Math.Max(y - radius, 0), y2 = Math.Min(y + radius, h);
			for (int lx = x1; lx < x2; lx++)
			{
				for (int ly = y1; ly < y2; ly++)
					if (src[lx, ly] != curr)
					{
						accum = false;
						break;
					}
				if (!accum) break;
			}

			// Full scale for 16 bits marks a uniform window; 0 marks any difference.
			return accum ? (ushort)65535 : (ushort)0;
		}

		static Matrix<float> CalculateResult(Matrix<float> source, int radius,
			bool binary)
		{
			// extract basic information
			int width = source.Width, height = source.Height;

			// allocate results
			var res = new Matrix<float>(width, height, 0);

			// get type-casted collections
			var pRes = (float[,])res;
			var pSrc = (float[,])source;

			// copy and calculate
			if (binary)
			{
				Parallel.For(0, width, x =>
				{
					for (int y = 0; y < height; y++)
						pRes[x, y] = CalculatePixelBinary(pSrc,
							width, height, x, y, radius);
				});
			}
			else
			{
				// Same column-parallel split as the 8-bit version.
				Parallel.For(0, width, x =>
				{
					for (int y = 0; y < height; y++)
					{
						float d = CalculatePixel(pSrc, width, height, x, y, radius);
						pRes[x, y] = d;
					}
				});
			}

			return res;
		}

		static float CalculatePixel(float[,] src, int w, int h, int x, int y, int radius)
		{
			// get current color
			float curr = src[x, y];

			// accumulate variation
			float dLoc = 0;

			// collect data
			int x1 = Math.Max(x - radius, 0), x2 = Math.Min(x + radius, w);
			int y1 = Math.Max(y - radius, 0), y2 = Math.Min(y + radius, h);
			for (int lx = x1; lx < x2; lx++)
				for (int ly = y1; ly < y2; ly++)
					dLoc += Math.Abs(curr - src[lx, ly]);

			// compute final result
			int norm = (x2 - x1) * (y2 - y1);
			// No cast here, so the float result keeps the fractional mean.
			return dLoc / norm;
		}

		static float CalculatePixelBinary(float[,] src, int w, int h, int x, int y, int radius)
		{
			// get current color
			float curr = src[x, y];

			// accumulate variation
			bool accum = true;

			// collect data
			int x1 = Math.Max(x - radius, 0), x2 = Math.Min(x + radius, w);
			int y1 = Math.Max(y - radius, 0), y2 = Math.Min(y + radius, h);
			for (int lx = x1; lx < x2; lx++)
			{
				for (int ly = y1; ly < y2; ly++)
					if (Math.Abs(src[lx, ly] - curr) > float.Epsilon)
					{
						accum = false;
						break;
					}
				if (!accum) break;
			}

			// Float output marks a uniform window as 1 instead of a full-scale integer value.
			return accum ? 1 : 0;
		}

		#endregion // Calculations
	}
}
