/*
 * Combines two images by bitwise exclusive or, pixel by pixel, optionally limited by a gray byte
 * mask, and emits the result with the lowest state of the two image inputs.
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
	/// Berechnet die binäre Exklusiv-Oder-Verknüpfung, pixelweise
	/// </summary>
	[NodeInfo("cvXor", "OpenCV","Berechnet eine Exlusiv-Oder-Verknüpfung je Pixel.")]
	public class NcvXor: StreamNode{
		readonly InPort
			img1IP, img2IP, //Eingangsbilder
			maskIP; 			//Maske, evtl null
		readonly OutPort
			oP;

		static NcvXor(){
			ImageConverter.Initialize();
		}

		public NcvXor(){
			var grayGroup = new InPortDataTypeGroup(ImageTypeHelper.allTypes);
			img1IP = new InPort (this,"img1",grayGroup);
			img2IP = new InPort (this,"img2",grayGroup);


			maskIP = new InPort (this,"mask",typeof(Image<Gray,byte>));

			oP = new OutPort (this,"result", grayGroup);
		}

		public override void Work(TokenSet ts){
			// Done before MinTokenState is read so the optional mask does not lower the combined
			// state.
			ts.ExcludeFromMinMaxCalculation (new[]{ "mask" });

			Image<Gray,byte> mask = ts[maskIP].GetValue<Image<Gray,byte>>(null);

			TokenState state = ts.MinTokenState;

			IImage img1 = ts [img1IP].GetValue<IImage> (null),
				img2 = ts [img2IP].GetValue<IImage> (null);

			if(img1 != null && img2 != null){
				IImage r = ImageTypeHelper.CreateImage(img1);
				// Example: byte pixels 12 and 10 give 6; a null mask pointer means all pixels are
				// processed.
				CvInvoke.cvXor (img1.Ptr, img2.Ptr,r.Ptr, mask == null ? IntPtr.Zero : mask.Ptr);
				oP.UpdateToken (r,state, ts.StreamOfSet,ts.IndexOfSet);
			}else{
				// If either image is missing the output is marked not set at the set's stream and
				// index.
				oP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
			}

		}
	}
}
