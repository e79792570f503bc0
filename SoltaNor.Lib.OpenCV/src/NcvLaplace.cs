/*
 * Applies OpenCV's Laplacian operator to a float image, with the aperture size taken from a second
 * input port. The constructor creates the ports, OnInitPortDefaults seeds the aperture port with
 * APERTURE_SIZE, InitVisualization places that port on the node's left side, and Work filters the
 * image into a new one and emits it, or emits a NotSet token when no image or a NotSet input is
 * present.
 */
using System;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using Emgu.CV;
using Emgu.CV.CvEnum;
using System.Drawing;

namespace SoltaNor.Lib.OpenCV {
	/// <summary>
	/// Wendet den Laplace-Filter auf ein Bild an.
	/// Als Parameter werden das Bild sowie die Apertur (bzw. Filtergröße) benötigt.
	/// Es wird das gefilterte Bild zurückgegeben
	/// </summary>
	[NodeInfo( "cvLaplace", "OpenCV", "Wendet den Laplace-Filter auf ein Bild an." )]
	public class NcvLaplace : VisualNode {
		/// <summary>
		/// Aperture 1 makes cvLaplace use its 3x3 kernel with a centre weight of -4 and weights of
		/// 1 on the four direct neighbours.
		/// </summary>
		private const int APERTURE_SIZE = 1;

		private readonly InPort
			iP, apertureSzIP;
		private readonly OutPort
			oP;

		static NcvLaplace() {
			ImageConverter.Initialize();
		}

		public NcvLaplace()
			: base( true, false ) {
			iP = new InPort( this, "img", ImageTypeHelper.floatTypes);
			apertureSzIP = new InPort( this, "apertureSize", typeof( Int32 ) );

			oP = new OutPort( this, "result", iP );

			AttachExtension( new InPortPersistenceExt() );
		}

		public override void OnInitPortDefaults() {
			base.OnInitPortDefaults();

			apertureSzIP.UpdateToken( new Token( APERTURE_SIZE ) );
		}

		protected override void InitVisualization( NodeVisualization nVis ) {
			base.InitVisualization( nVis );
			apertureSzIP.AttachExtension( new PortVisualization( PortOrientation.LEFT, 0 ) );
		}

		public override void Work( TokenSet ts ) {
			// This is the lowest state over both inputs, so a NotSet aperture suppresses the
			// result just as a NotSet image does.
			TokenState state = ts.MinTokenState;
			IImage img; int apertureSize;

			Token imgToken = ts[iP];
			img = imgToken.GetValue<IImage>( null );
			apertureSize = ts[apertureSzIP].GetValue<Int32>( APERTURE_SIZE );

			if (state != TokenState.NotSet && img != null) {
				IImage result = ImageTypeHelper.CreateImage(img);
				CvInvoke.cvLaplace( img.Ptr, result.Ptr, apertureSize );
				oP.UpdateToken( result, state, ts.StreamOfSet, ts.IndexOfSet );
			}
			else
				oP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
		}
	}
}
