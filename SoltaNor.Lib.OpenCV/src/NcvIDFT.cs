/*
 * Takes a single-channel float Fourier spectrum, runs OpenCV's inverse DFT on it into a new image
 * and emits the reconstructed image; a NotSet input or an absent image gives a NotSet output at
 * the same stream and index.
 */
using System;
using SoltaNor.Core;
using Emgu.CV;
using Emgu.CV.CvEnum;
using System.Drawing;
using Emgu.CV.Structure;

namespace SoltaNor.Lib.OpenCV {
	/// <summary>
	/// Führt eine inverse diskrete Fourier-Transformation auf einem Bild aus.	 
	/// </summary>
	[NodeInfo( "cvIDFT", "OpenCV", "Führt eine inverse diskrete Fourier-Transformation auf einem Bild aus." )]
	public class NcvIDFT : StreamNode {
		private InPort
			iP;
		private OutPort
			oP;

		static NcvIDFT() {
			ImageConverter.Initialize();
		}

		public NcvIDFT() {
			iP = new InPort( this, "fourierSpec", typeof( Image<Gray, Single> ) );
			oP = new OutPort( this, "img", typeof( Image<Gray, Single> ) );
		}

		public override void Work( TokenSet ts ) {
			if (ts.MinTokenState != TokenState.NotSet) {
				Image<Gray, Single> img = ts[iP].GetValue<Image<Gray, Single>>( null );
				if (img != null) {
					IImage output = ImageTypeHelper.CreateImage(img);
					// CV_DXT_INV_SCALE divides by the element count, so a forward then inverse
					// transform returns the original values; for example, a 4x4 image's unscaled
					// inverse would come out 16 times too large.
					CvInvoke.cvDFT( img.Ptr, output.Ptr, CV_DXT.CV_DXT_INV_SCALE, 0 );
					oP.UpdateToken( output, ts.MinTokenState, ts.StreamOfSet, ts.IndexOfSet );
				}
				else
					oP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
			}
			else
				oP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
		}
	}
}
