/*
 * Applies the per-pixel exponential to a floating-point image: Work reads the image token, fills a
 * freshly created image with e raised to each pixel, and forwards it with the input token's own
 * state, stream and index.
 */
using System;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using Emgu.CV;
using Emgu.CV.CvEnum;
using System.Drawing;

namespace SoltaNor.Lib.OpenCV {
	/// <summary>
	/// Berechnet den Exponenten jedes Pixels.
	/// Als Parameter wird das Bild benötigt.
	/// Es wird das Ergebnisbild zurückgegeben
	/// </summary>
	[NodeInfo( "cvExp", "OpenCV", "Berechnet den Exponenten jedes Pixels.")]
	public class NcvExp : StreamNode {
		private readonly InPort
			iP;
		private readonly OutPort
			oP;

		static NcvExp() {
			ImageConverter.Initialize();
		}

		public NcvExp() {

			iP = new InPort( this, "img",  ImageTypeHelper.floatingTypes);
			oP = new OutPort( this, "result", iP );
		}

		public override void Work( TokenSet ts ) {
			Token imgToken = ts[iP];
			IImage img = imgToken.GetValue<IImage>( null );
			// A missing image yields a NotSet output at the same position rather than no token at
			// all.
			if (img != null) {
				IImage result = ImageTypeHelper.CreateImage(img);
				CvInvoke.cvExp( img.Ptr, result.Ptr );
				oP.UpdateToken( result, imgToken.State, imgToken.Stream, imgToken.Index );
			}
			else
				oP.UpdateTokenNotSet( imgToken.Stream, imgToken.Index );
		}
	}
}
