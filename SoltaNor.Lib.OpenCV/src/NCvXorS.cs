/*
 * Combines every pixel of an image with a scalar by bitwise exclusive or, optionally limited by a
 * gray byte mask, and emits the result with the lowest state of the non-mask inputs.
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
	/// Berechnet die binäre Exklusiv-Oder-Verknüpfung vom einem Skalar, pixelweise
	/// </summary>
	[NodeInfo("cvXorS", "OpenCV","Berechnet eine bitweise Exklusiv-Oder-Verknüpfung mit einem Skalar.")]
	public class NcvXorS: VisualNode{
		readonly InPort
		imgIP, valueIP, //Eingangsbild, Wert
		maskIP; 			//Maske, evtl null
		readonly OutPort
		oP;

		static NcvXorS(){
			ImageConverter.Initialize();
		}

		public NcvXorS():base(true,false){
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
			// An unset value defaults to 0, which leaves pixels unchanged.
			Gray value = new Gray(ts [valueIP].GetValue<double> (0));

			if(img != null){
				IImage r = ImageTypeHelper.CreateImage(img);
				// Example: value 255 turns a byte pixel of 15 into 240; a null mask pointer means
				// all pixels are processed.
				CvInvoke.cvXorS (img.Ptr, value.MCvScalar, r.Ptr, mask == null ? IntPtr.Zero : mask.Ptr);
				oP.UpdateToken (r,state, ts.StreamOfSet,ts.IndexOfSet);
			}else{
				// Without an image the output is marked not set at the set's stream and index.
				oP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
			}

		}
	}
}
