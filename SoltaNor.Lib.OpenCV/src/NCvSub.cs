/*
 * Subtracts a second image from the first pixel by pixel, optionally limited by a gray byte mask,
 * and emits the difference tagged with the lowest state of the two image inputs.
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
/// Berechnet die Differenz, pixelweise
/// </summary>
	[NodeInfo("cvSub", "OpenCV","Berechnet die Differenz je Pixel.")]
	public class NcvSub: StreamNode{
		readonly InPort
			img1IP, img2IP, //Eingangsbilder
			maskIP; 			//Maske, evtl null
		readonly OutPort
			oP;

		static NcvSub(){
			ImageConverter.Initialize();
		}

		public NcvSub(){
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
				// A missing mask becomes a null pointer, so OpenCV processes every pixel; byte
				// results saturate, so 10 - 30 gives 0.
				CvInvoke.cvSub (img1.Ptr, img2.Ptr,r.Ptr, mask == null ? IntPtr.Zero : mask.Ptr);
				oP.UpdateToken (r,state, ts.StreamOfSet,ts.IndexOfSet);
			}else{
				// If either image is missing, the output is marked not set at the set's stream and
				// index.
				oP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
			}
		 
		}
	}
}
