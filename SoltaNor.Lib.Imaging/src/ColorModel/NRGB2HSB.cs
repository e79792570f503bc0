/*
 * Splits an RGB image with 8-bit, 16-bit or float channels into three separate hue, saturation and
 * brightness matrices, each with the same element type as the input's channels. Work picks the
 * branch that matches both the port's supported data type and the token's runtime type. It
 * allocates three zeroed matrices sized from the red channel and passes them to the Transform
 * overload for that depth. Each Transform walks the columns in parallel and calls the matching
 * ToHsb for every pixel, writing straight into the output arrays. The results are then published
 * on the H, S and B ports with the input token's state, stream and index.
 */
namespace SoltaNor.Lib.Imaging.ColorModel
{
	using System;
	using System.Collections.Generic;
	using System.Threading.Tasks;
	using Core;
	using Ext.Visual;
	using Types.Base;
	using Types.Imaging;

	[ResourceNodeInfo("Imaging_ColorModel")]
	public class NRGB2HSB : VisualNode
	{
		#region Fields (2) 

		private readonly InPort rgbIP;
		private readonly OutPort[] colorOPs;

		#endregion Fields 
		
		#region Constructors (1) 

		public NRGB2HSB()
			: base(true, false)
		{
			this.rgbIP = new InPort(this, "RGB", typeof(RGBImage), typeof(RGBImage16), typeof(RGBImage32));
			// One provider maps the connected input type to the output type (for example,
			// RGBImage16 gives Matrix<UInt16>). All three outputs share it, so they carry the same
			// element type.
			var rgbHsbDataType = new MappingOutPortDataTypeProvider(
				this.rgbIP,
				new Dictionary<Type, Type>
				{
					{ typeof(RGBImage), typeof(Matrix<byte>) },
					{ typeof(RGBImage16), typeof(Matrix<UInt16>) },
					{ typeof(RGBImage32), typeof(Matrix<float>) }
				});
			// The order matters: Work writes hue to index 0, saturation to 1 and brightness to 2,
			// and InitVisualization uses each index as the port's slot on the right side.
			this.colorOPs = new OutPort[]
			{
				new OutPort(this, "H", rgbHsbDataType),
				new OutPort(this, "S", rgbHsbDataType),
				new OutPort(this, "B", rgbHsbDataType)
			};
		}

		#endregion Constructors 
		
		#region Methods (8) 

		protected override void InitVisualization(NodeVisualization nVis)
		{
			this.CustomAreaPicture = Properties.Resources.NRGB2HSB;

			this.rgbIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 0));
			for (int i = 0; i < this.colorOPs.Length; i++)
				this.colorOPs[i].AttachExtension(new PortVisualization(PortOrientation.RIGHT, i));
		}

		public override void Work(TokenSet ts)
		{
			Token rgbToken = ts[this.rgbIP];
			TokenState state = rgbToken.State;
			Stream stream = rgbToken.Stream;
			Int64 index = rgbToken.Index;

			// A not-set or null input still produces a not-set token on every output at the same
			// stream and index, so all three outputs advance together.
			if ((state == TokenState.NotSet) || (rgbToken.Value == null))
			{
				foreach (var colorOP in this.colorOPs)
					colorOP.UpdateTokenNotSet(stream, index);
				return;
			}


			// Both the port's supported type and the value's runtime type must match. If no branch
			// matches, no output is updated in this call.
			if ((this.rgbIP.SupportedDataType == typeof(RGBImage)) &&
					(rgbToken.Value is RGBImage))
			{
				// get value
				var rgb = rgbToken.GetValue<RGBImage>(null);

				// get dimensions
				int width = rgb.R.Width;
				// Width and height are taken from the red channel only. Transform indexes the
				// green and blue channels with the same bounds.
				int height = rgb.R.Height;

				// set result
				var h = new Matrix<byte>(width, height, 0);
				var s = new Matrix<byte>(width, height, 0);
				var b = new Matrix<byte>(width, height, 0);

				// work
				Transform(rgb, h, s, b);

				// on success
				this.colorOPs[0].UpdateToken(h, state, stream, index);
				this.colorOPs[1].UpdateToken(s, state, stream, index);
				this.colorOPs[2].UpdateToken(b, state, stream, index);
			}
			else if ((this.rgbIP.SupportedDataType == typeof(RGBImage16)) &&
								(rgbToken.Value is RGBImage16))
			{
				// get value
				var rgb = rgbToken.GetValue<RGBImage16>(null);

				// get dimensions
				int width = rgb.R.Width;
				int height = rgb.R.Height;

				// set result
				var h = new Matrix<UInt16>(width, height, 0);
				var s = new Matrix<UInt16>(width, height, 0);
				var b = new Matrix<UInt16>(width, height, 0);

				// work
				Transform(rgb, h, s, b);

				// on success
				this.colorOPs[0].UpdateToken(h, state, stream, index);
				this.colorOPs[1].UpdateToken(s, state, stream, index);
				this.colorOPs[2].UpdateToken(b, state, stream, index);
			}
			else if ((this.rgbIP.SupportedDataType == typeof(RGBImage32)) &&
								(rgbToken.Value is RGBImage32))
			{
				// get value
				var rgb = rgbToken.GetValue<RGBImage32>(null);

				// get dimensions
				int width = rgb.R.Width;
				int height = rgb.R.Height;

				// set result
				var h = new Matrix<float>(width, height, 0f);
				var s = new Matrix<float>(width, height, 0f);
				var b = new Matrix<float>(width, height, 0f);

				// work
				Transform(rgb, h, s, b);

				// on success
				this.colorOPs[0].UpdateToken(h, state, stream, index);
				this.colorOPs[1].UpdateToken(s, state, stream, index);
				this.colorOPs[2].UpdateToken(b, state, stream, index);
			}
		}
		
		private static void Transform(RGBImage rgb, Matrix<byte> h, Matrix<byte> s, Matrix<byte> b)
		{
			// get dimensions
			int width = h.Width;
			int height = h.Height;

			// get arrays
			byte[,] rgbR = rgb.R,
				rgbG = rgb.G,
				rgbB = rgb.B,
				hsbH = h,
				hsbS = s,
				hsbB = b;

			// parallel process
			Parallel.For(0, width, x =>
			{
				// Each parallel iteration owns one column x and writes only that column of the
				// three outputs, so no two iterations write the same element.
				for (int y = 0; y < height; ++y)
					ToHsb(rgbR[x, y], rgbG[x, y], rgbB[x, y],
						out hsbH[x, y], out hsbS[x, y], out hsbB[x, y]);
			});
		}

		private static void ToHsb(byte red, byte green, byte blue,
			out byte hue, out byte sat, out byte bright)
		{
			float fHue, fSat, fBright;
			float cr = red;
			float cg = green;
			float cb = blue;

			float max = Math.Max(cr, Math.Max(cg, cb));
			// Pure black (max 0) returns all zeros before the saturation step divides by max.
			if (max <= 0)
			{
				hue = sat = bright = 0;
				return;
			}

			float min = Math.Min(cr, Math.Min(cg, cb));
			float dif = max - min;

			// For greys, max equals min, so hue is set to 0. Saturation also comes out 0 because
			// dif is 0.
			if (max > min)
			{
				// Green is tested first, so any tie with green uses the green sector (60 to 180
				// degrees). Blue covers 180 to 300. Red covers 300 to 360 when blue exceeds green,
				// and 0 to 60 otherwise. Example: R=255, G=0, B=128 gives (0-128)/255*60+360 ≈
				// 329.9 degrees.
				if (cg >= max)
					fHue = ((cb - cr) / dif) * 60f + 120f;
				else if (cb >= max)
					fHue = ((cr - cg) / dif) * 60f + 240f;
				else if (cb > cg)
					fHue = ((cg - cb) / dif) * 60f + 360f;
				else
					fHue = ((cg - cb) / dif) * 60f;
				if (fHue < 0f)
					fHue += 360f;
			}
			else
				fHue = 0f;

			// Degrees are scaled to 0..255, so the example's 329.9 becomes about 233.7, which the
			// cast below truncates to 233.
			fHue *= 255f / 360f;
			// Saturation is the channel spread relative to the maximum, scaled to 0..255. In the
			// example it is 255/255*255 = 255. Brightness is the largest channel unchanged.
			fSat = (dif / max) * 255f;
			fBright = max;

			hue = (byte)fHue;
			sat = (byte)fSat;
			bright = (byte)fBright;
		}


		private static void Transform(RGBImage16 rgb, Matrix<UInt16> h, Matrix<UInt16> s, Matrix<UInt16> b)
		{
			// get dimensions
			int width = h.Width;
			int height = h.Height;

			// get arrays
			UInt16[,] rgbR = rgb.R,
				rgbG = rgb.G,
				rgbB = rgb.B,
				hsbH = h,
				hsbS = s,
				hsbB = b;

			// parallel process
			Parallel.For(0, width, x =>
			{
				for (int y = 0; y < height; ++y)
					ToHsb(rgbR[x, y], rgbG[x, y], rgbB[x, y],
						out hsbH[x, y], out hsbS[x, y], out hsbB[x, y]);
			});
		}

		private static void ToHsb(UInt16 red, UInt16 green, UInt16 blue,
			out UInt16 hue, out UInt16 sat, out UInt16 bright)
		{
			float fHue, fSat, fBright;
			float cr = red;
			float cg = green;
			float cb = blue;

			float max = Math.Max(cr, Math.Max(cg, cb));
			if (max <= 0)
			{
				hue = sat = bright = 0;
				return;
			}

			float min = Math.Min(cr, Math.Min(cg, cb));
			float dif = max - min;

			if (max > min)
			{
				if (cg >= max)
					fHue = ((cb - cr) / dif) * 60f + 120f;
				else if (cb >= max)
					fHue = ((cr - cg) / dif) * 60f + 240f;
				else if (cb > cg)
					fHue = ((cg - cb) / dif) * 60f + 360f;
				else
					fHue = ((cg - cb) / dif) * 60f;
				if (fHue < 0f)
					fHue += 360f;
			}
			else
				fHue = 0f;

			// This factor is 65535 / 360, so hue spans 0..65535 like the 16-bit channels.
			// Saturation is scaled by 65535 the same way, and the casts below truncate.
			fHue *= 182.04166666666666666666666666667f;
			fSat = (dif / max) * 65535f;
			fBright = max;

			hue = (UInt16)fHue;
			sat = (UInt16)fSat;
			bright = (UInt16)fBright;
		}


		private static void Transform(RGBImage32 rgb, Matrix<float> h, Matrix<float> s, Matrix<float> b)
		{
			// get dimensions
			int width = h.Width;
			int height = h.Height;

			// get arrays
			float[,] rgbR = rgb.R,
				rgbG = rgb.G,
				rgbB = rgb.B,
				hsbH = h,
				hsbS = s,
				hsbB = b;

			// parallel process
			Parallel.For(0, width, x =>
			{
				for (int y = 0; y < height; ++y)
					ToHsb(rgbR[x, y], rgbG[x, y], rgbB[x, y], out hsbH[x, y], out hsbS[x, y], out hsbB[x, y]);
			});
		}

		/// <summary>
		/// This uses the same sector logic as the integer overloads. Hue and saturation come out in
		/// 0..1, with hue divided by 360. Brightness is the largest input channel as given, with no
		/// rescaling.
		/// </summary>
		private static void ToHsb(float r, float g, float b, out float retH, out float retS, out float retB)
		{
			float computedH = 0;
			float computedS = 0;
			float computedV = 0;
			float colorMax = Math.Max(r, Math.Max(g, b));

			if (colorMax <= 0)
			{
				retH = 0;
				retS = 0;
				retB = 0;
				return;
			}

			float colorMin = Math.Min(r, Math.Min(g, b));
			float difference = colorMax - colorMin;

			if (colorMax > colorMin)
			{
				if (g >= colorMax)
					computedH = ((b - r) / difference) * 60f + 120f;
				else if (b >= colorMax)
					computedH = ((r - g) / difference) * 60f + 240f;
				else if (b > g)
					computedH = ((g - b) / difference) * 60f + 360f;
				else
					computedH = ((g - b) / difference) * 60f;
				if (computedH < 0f)
					computedH += 360f;
			}
			else
				computedH = 0f;

			computedH /= 360f;
			computedS = (difference / colorMax);
			computedV = colorMax;

			retH = computedH;
			retS = computedS;
			retB = computedV;
		}

		#endregion Methods 
	}
}
