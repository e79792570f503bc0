/*
 * Takes a single-channel float cosine spectrum, runs OpenCV's inverse discrete cosine transform on
 * it into a new image and emits the result; a NotSet input or an absent image gives a NotSet
 * output token at the same stream and index.
 */
using System;
using SoltaNor.Core;
using Emgu.CV;
using Emgu.CV.CvEnum;
using System.Drawing;
using Emgu.CV.Structure;

namespace SoltaNor.Lib.OpenCV {
	/// <summary>
	/// Führt eine inverse diskrete Cosinus-Transformation auf einem Bild aus.	 
	/// </summary>
	[NodeInfo( "cvIDCT", "OpenCV", "Führt eine inverse diskrete Cosinus-Transformation auf einem Bild aus." )]
	public class NcvIDCT : StreamNode {
		private InPort
			iP;
		private OutPort
			oP;

		static NcvIDCT() {
			ImageConverter.Initialize();
		}

		public NcvIDCT() {
			iP = new InPort( this, "cosSpec", typeof( Image<Gray, Single> ) );
			oP = new OutPort( this, "img", typeof( Image<Gray, Single> ) );
		}

		public override void Work( TokenSet ts ) {
			if (ts.MinTokenState != TokenState.NotSet) {
				Image<Gray, Single> img = ts[iP].GetValue<Image<Gray, Single>>( null );
				if (img != null) {
					IImage output = ImageTypeHelper.CreateImage(img);
					// The inverse flag turns cvDCT from the forward transform into its inverse, so
					// a spectrum made by a forward DCT maps back to the image.
					CvInvoke.cvDCT( img.Ptr, output.Ptr, CV_DCT_TYPE.CV_DXT_INVERSE );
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
