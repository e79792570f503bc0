/*
 * Produces the next larger pyramid level of an image: Work allocates a double-size destination,
 * runs OpenCV's 5x5 Gaussian expansion into it and forwards it with the input token's state,
 * stream and index.
 */
using System;
using System.Drawing;
using SoltaNor.Core;
using Emgu.CV;
using Emgu.CV.CvEnum;
using SoltaNor.Ext.Visual;

namespace SoltaNor.Lib.OpenCV{
	[NodeInfo("cvPyrUp", "OpenCV","Berechnet die nächst höhere Stufe der Pyramide.")]
	/// <summary>
	/// Berechnet die nächst höhere Stufe der Pyramide.
	/// </summary>
	public class NcvPyrUp: StreamNode{
		readonly InPort
		iP;			//Eingangsbild
		readonly OutPort
		oP;

		/// <summary>
		/// Runs once before the type is first used, so ImageConverter is initialized before any
		/// instance works.
		/// </summary>
		static NcvPyrUp(){
			ImageConverter.Initialize();
		}

		public NcvPyrUp(){
			iP = new InPort (this,"img",ImageTypeHelper.allTypes);

			oP = new OutPort (this, "result", iP);
		}

		public override void Work(TokenSet ts){
			Token t = ts[iP];
			IImage image = t.GetValue<IImage>(null);

			if(image != null){
				// Left shift doubles each side: 320x240 gives 640x480.
				IImage dst = ImageTypeHelper.CreateImage(image, image.Size.Width << 1, image.Size.Height << 1);
				CvInvoke.cvPyrUp (image.Ptr, dst.Ptr, FILTER_TYPE.CV_GAUSSIAN_5x5);

				oP.UpdateToken (dst, t.State, t.Stream, t.Index);
			}else{
				// Without an image the output is marked not set at the same stream and index.
				oP.UpdateTokenNotSet(t.Stream, t.Index);
			}
		}
	}
}
