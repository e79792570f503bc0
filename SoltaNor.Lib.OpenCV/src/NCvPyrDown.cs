/*
 * Produces the next smaller pyramid level of an image: Work allocates a half-size destination,
 * runs OpenCV's 5x5 Gaussian reduction into it and forwards it with the input token's state,
 * stream and index.
 */
using System;
using System.Drawing;
using SoltaNor.Core;
using Emgu.CV;
using Emgu.CV.CvEnum;
using SoltaNor.Ext.Visual;

namespace SoltaNor.Lib.OpenCV{
	[NodeInfo("cvPyrDown", "OpenCV","Berechnet die nächst niedrige Stufe der Pyramide.")]
	/// <summary>
	/// Berechnet die nächst niedrige Stufe der Pyramide.
	/// </summary>
	public class NcvPyrDown: StreamNode{
		readonly InPort
		iP;			//Eingangsbild
		readonly OutPort
		oP;

		/// <summary>
		/// Runs once before the type is first used, so ImageConverter is initialized before any
		/// instance works.
		/// </summary>
		static NcvPyrDown(){
			ImageConverter.Initialize();
		}

		public NcvPyrDown(){
			iP = new InPort (this,"img",ImageTypeHelper.allTypes);

			oP = new OutPort (this, "result", iP);
		}

		public override void Work(TokenSet ts){
			Token t = ts[iP];
			IImage image = t.GetValue<IImage>(null);

			if(image != null){
				// Right shift halves each side, rounding down: 640x480 gives 320x240.
				IImage dst = ImageTypeHelper.CreateImage(image, image.Size.Width >> 1, image.Size.Height >> 1);
				CvInvoke.cvPyrDown (image.Ptr, dst.Ptr, FILTER_TYPE.CV_GAUSSIAN_5x5);

				oP.UpdateToken (dst, t.State, t.Stream, t.Index);
			}else{
				// Without an image the output is marked not set at the same stream and index.
				oP.UpdateTokenNotSet(t.Stream, t.Index);
			}
		}
	}
}
