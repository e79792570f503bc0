/*
 * Converts an 8-bit, 16-bit or float RGB image into a float Lab image using a chosen RGB colour
 * space, with optional white point and gamma overrides. Work resolves the colour space (sRGB by
 * default) and adapts it to the requested white point with the Bradford method. It then takes
 * gamma from its port, or from the adapted space when none is given. Transform linearises each
 * pixel with that gamma and converts it through XYZ to Lab, processing columns in parallel.
 */
namespace SoltaNor.Lib.Imaging.ColorModel
{
	using System;
	using System.Threading.Tasks;
	using Core;
	using Ext.Visual;
	using Types.Base;
	using Types.Imaging;

	[ResourceNodeInfo("Imaging_ColorModel")]
	public class NRGB2Lab : VisualNode
	{
		#region Static Fields (1) 

		private static readonly RgbColorSpace DEF_COLORSPACE = RgbColorSpace.ByName[RgbColorSpaceName.sRGB];

		#endregion Static Fields 

		#region Fields (5) 

		private readonly InPort rgbIP;
		private readonly InPort colorSpaceIP;
		private readonly InPort whitePointIP;
		private readonly InPort gammaIP;
		private readonly OutPort labOP;

		#endregion Fields 
		
		#region Constructors (1) 

		public NRGB2Lab()
			: base(true, false)
		{
			this.rgbIP = new InPort(this, "RGB", typeof(RGBImage), typeof(RGBImage16), typeof(RGBImage32));
			this.colorSpaceIP = new InPort(this, "colorSpace", typeof(RgbColorSpace));
			this.whitePointIP = new InPort(this, "whitePoint", typeof(Whitepoint)) { IsMandatory = false };
			this.gammaIP = new InPort(this, "gamma", typeof(GammaCompanding)) { IsMandatory = false };
			this.labOP = new OutPort(this, "Lab", typeof(LabImage32));
		}

		#endregion Constructors 


		#region Methods (4) 

		protected override void InitVisualization(NodeVisualization nVis)
		{
			this.CustomAreaPicture = Properties.Resources.NRGB2Lab;

			this.rgbIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 0));
			this.colorSpaceIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 1));
			this.whitePointIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 2));
			this.gammaIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 3));
			this.labOP.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 0));
		}
			
		public override void OnInitPortDefaults()
		{
			base.OnInitPortDefaults();

			// Gives the colour space port an sRGB token as its default value.
			this.colorSpaceIP.UpdateToken(new Token(DEF_COLORSPACE));
		}

		public override void Work(TokenSet ts)
		{
			Token rgbToken = ts[this.rgbIP];
			Token colorSpaceToken = ts[this.colorSpaceIP];
			Token whitePointToken = ts[this.whitePointIP];
			Token gammaToken = ts[this.gammaIP];
			// This must run before MinTokenState and the set's stream and index are read, so the
			// optional white point and gamma ports are excluded from that calculation.
			ts.ExcludeFromMinMaxCalculation(this.whitePointIP.Name, this.gammaIP.Name);


			TokenState state = ts.MinTokenState;
			Stream stream = ts.StreamOfSet;
			Int64 index = ts.IndexOfSet;

			RgbColorSpace colorSpace = colorSpaceToken.GetValue<RgbColorSpace>(DEF_COLORSPACE);
			Whitepoint transf2WP = whitePointToken.GetValue<Whitepoint>(colorSpace.WhitePoint);
			// The space is adapted first, so a missing gamma token defaults to the adapted space's
			// gamma. The adapted white point also becomes the Lab reference white in Transform.
			colorSpace = colorSpace.ConvertToWhitepoint(transf2WP, ChromaticAdaptionMethod.Bradford);
			GammaCompanding gamma = gammaToken.GetValue<GammaCompanding>(colorSpace.Gamma);

			// Anything other than an IRGBImage, null included, produces a not-set Lab output.
			if (rgbToken.Value is IRGBImage)
				this.labOP.UpdateToken(Transform((IRGBImage)rgbToken.Value, colorSpace, gamma),
					state, stream, index);
			else
				this.labOP.UpdateTokenNotSet(stream, index);
		}

		private static LabImage32 Transform(IRGBImage rgb, RgbColorSpace colorSpace, GammaCompanding gamma)
		{
			int width = rgb.Width;
			int height = rgb.Height;
			var lab = new LabImage32(width, height, 0f, 0f, 0f);

			Parallel.For(0, width, x =>
			{
				for (int y = 0; y < height; ++y)
				{
					// The pixel is copied into a local and its companding is reversed before
					// conversion. The result is always float, whatever the input's channel depth.
					var rgbColor = rgb[x, y];
					// uncompress
					gamma.ReverseInPlace(ref rgbColor);

					// convert
					lab[x, y] = colorSpace.ConvertRGB2XYZ(rgbColor).To_Lab(colorSpace.WhitePoint);
				}
			});

			return lab;
		}
		#endregion Methods 

	}
}
