/*
 * Subtracts every pixel of an image from a scalar, optionally limited by a gray byte mask, and
 * emits the result with the lowest state of the non-mask inputs; the value port is drawn on the
 * node's left side.
 */
using System;
using SoltaNor.Core;
using Emgu.CV;
using Emgu.CV.Structure;
using Emgu.CV.CvEnum;
using SoltaNor.Ext.Visual;
using SoltaNor.Model;

namespace SoltaNor.Lib.OpenCV{
	/// <summary>
	/// Berechnet die Differenz von einem Skalar, pixelweise
	/// </summary>
	[NodeInfo("cvSubRS", "OpenCV","Berechnet die Differenz je Pixel zu einem Skalar.")]
	public class NcvSubRS: VisualNode{
		readonly InPort
		imgIP, valueIP, //Eingangsbild, Wert
		maskIP; 			//Maske, evtl null
		readonly OutPort
		oP;

		static NcvSubRS(){
			ImageConverter.Initialize();
		}

		public NcvSubRS():base(true,false){
			var grayGroup = new InPortDataTypeGroup(ImageTypeHelper.allTypes);
			imgIP = new InPort (this,"img",grayGroup);
			maskIP = new InPort (this,"mask",typeof(Image<Gray,byte>));
			valueIP = new InPort (this,"value",typeof(double));

			oP = new OutPort (this,"result", grayGroup);
		}

		protected override void InitVisualization (NodeVisualization nVis)
		{
			base.InitVisualization (nVis);

			// Places the value port on the left edge at position 0.
			valueIP.AttachExtension (new PortVisualization(PortOrientation.LEFT,0));
		}
		public override void Work(TokenSet ts){
			// Done before MinTokenState is read so the optional mask does not lower the combined
			// state.
			ts.ExcludeFromMinMaxCalculation (new[]{ "mask" });

			Image<Gray,byte> mask = ts[maskIP].GetValue<Image<Gray,byte>>(null);

			TokenState state = ts.MinTokenState;

			IImage img = ts [imgIP].GetValue<IImage> (null);
			// An unset value defaults to 0, so the result is 0 minus each pixel, which on a byte
			// image saturates every pixel to 0.
			Gray value = new Gray(ts [valueIP].GetValue<double> (0));

			if(img != null){
				IImage r = ImageTypeHelper.CreateImage(img);
				// Computes value minus pixel: with value 255 a byte pixel of 100 becomes 155,
				// inverting the image; a null mask pointer means all pixels are processed.
				CvInvoke.cvSubRS (img.Ptr, value.MCvScalar, r.Ptr, mask == null ? IntPtr.Zero : mask.Ptr);
				oP.UpdateToken (r,state, ts.StreamOfSet,ts.IndexOfSet);
			}else{
				// Without an image the output is marked not set at the set's stream and index.
				oP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
			}

		}
	}
}
