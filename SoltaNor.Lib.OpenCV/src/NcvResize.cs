/*
 * Rescales an image of any supported type to a width and height read from two parameter ports,
 * using the interpolation mode from a third. OnInitPortDefaults seeds those ports with 256, 256
 * and nearest-neighbour, InitVisualization stacks them on the left at positions 0 to 2, and Work
 * creates the destination image and lets cvResize fill it. A NotSet input or an absent image gives
 * a NotSet output at the same stream and index.
 */
using System;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using Emgu.CV;
using Emgu.CV.CvEnum;
using System.Drawing;

namespace SoltaNor.Lib.OpenCV {
	/// <summary>
	/// Ändert die Größe eines Bildes.
	/// Als Parameter werden das Bild, welches geändert werden soll,
	/// sowie die dazu verwendete Methode (Interpolation) bzw.
	/// die Größe des Ergebnisbilds (Breite, Höhe) benötigt.
	/// Es wird ein neues Bild mit der geänderten Größe zurückgegeben
	/// </summary>
	[NodeInfo( "cvResize", "OpenCV", "Ändert die Größe eines Bildes." )]
	public class NcvResize : VisualNode {
		private const int WIDTH_DEF = 256;
		private const int HEIGHT_DEF = 256;
		/// <summary>
		/// Nearest-neighbour copies the closest source pixel without blending, so only values
		/// already present in the input appear in the output.
		/// </summary>
		private const INTER METHOD_DEF = INTER.CV_INTER_NN;

		private readonly InPort
			iP, widthIP, heightIP, methodIP;
		private readonly OutPort
			oP;

		static NcvResize() {
			ImageConverter.Initialize();
		}

		public NcvResize()
			: base( true, false ) {

			iP = new InPort( this, "img", ImageTypeHelper.allTypes);
			widthIP = new InPort( this, "width", typeof( Int32 ) );
			heightIP = new InPort( this, "height", typeof( Int32 ) );
			methodIP = new InPort( this, "method", typeof( INTER ) );

			oP = new OutPort( this, "result", iP );

			AttachExtension( new InPortPersistenceExt() );
		}

		public override void OnInitPortDefaults() {
			base.OnInitPortDefaults();

			widthIP.UpdateToken( new Token( WIDTH_DEF ) );
			heightIP.UpdateToken( new Token( HEIGHT_DEF ) );
			methodIP.UpdateToken( new Token( METHOD_DEF ) );
		}

		protected override void InitVisualization( NodeVisualization nVis ) {
			base.InitVisualization( nVis );
			widthIP.AttachExtension( new PortVisualization( PortOrientation.LEFT, 0 ) );
			heightIP.AttachExtension( new PortVisualization( PortOrientation.LEFT, 1 ) );
			methodIP.AttachExtension( new PortVisualization( PortOrientation.LEFT, 2 ) );
		}

		public override void Work( TokenSet ts ) {
			// The state is taken over every input, so a NotSet width, height or method also
			// suppresses the result.
			TokenState state = ts.MinTokenState;
			IImage img; int width; int height; INTER method;

			Token imgToken = ts[iP];
			img = imgToken.GetValue<IImage>( null );
			Token widthToken = ts[widthIP];
			width = widthToken.GetValue<Int32>( WIDTH_DEF );
			Token heightToken = ts[heightIP];
			height = heightToken.GetValue<Int32>( HEIGHT_DEF );
			method = ts[methodIP].GetValue<INTER>( METHOD_DEF );

			if (state != TokenState.NotSet && img != null) {
				// cvResize scales the source to fit the destination's size, so the width and
				// height given here set the output size; for example, a 640x480 input with the
				// defaults comes out 256x256.
				IImage result = ImageTypeHelper.CreateImage(img, width, height);
        CvInvoke.cvResize(img.Ptr, result.Ptr, method);
				oP.UpdateToken( result, state, ts.StreamOfSet, ts.IndexOfSet );
			}
			else
				oP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
		}
	}
}
