/*
 * A stream node that takes a single-channel float image, runs OpenCV's forward discrete Fourier
 * transform on it into a new image of the same kind, and emits that spectrum on its output port.
 * When any input token is NotSet, or the image is absent, it emits a NotSet token at the same
 * stream and index instead, so downstream nodes still see that position.
 */
using System;
using SoltaNor.Core;
using Emgu.CV;
using Emgu.CV.CvEnum;
using System.Drawing;
using Emgu.CV.Structure;

namespace SoltaNor.Lib.OpenCV {
	/// <summary>
	/// Führt eine diskrete Fourier-Transformation auf einem Bild aus.	 
	/// </summary>
	[NodeInfo( "cvDFT", "OpenCV", "Führt eine diskrete Fourier-Transformation auf einem Bild aus." )]
	public class NcvDFT : StreamNode {
		private InPort
			iP;
		private OutPort
			oP;

		static NcvDFT() {
			ImageConverter.Initialize();
		}

		public NcvDFT() {
			iP = new InPort( this, "img", typeof( Image<Gray, Single> ) );
			oP = new OutPort( this, "fourierSpec", typeof( Image<Gray, Single> ) );
		}

		public override void Work( TokenSet ts ) {
			if (ts.MinTokenState != TokenState.NotSet) {
				Image<Gray, Single> img = ts[iP].GetValue<Image<Gray, Single>>( null );
				if (img != null) {
					IImage output = ImageTypeHelper.CreateImage(img);
					CvInvoke.cvDFT( img.Ptr, output.Ptr, CV_DXT.CV_DXT_FORWARD, 0 );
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
