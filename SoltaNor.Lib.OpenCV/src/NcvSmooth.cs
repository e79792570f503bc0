/*
 * Blurs or otherwise smooths an image of any supported type with cvSmooth, where a method port
 * picks the filter and four ports, p1 to p4, carry its numeric arguments. OnInitPortDefaults seeds
 * method, p1 and p2 with Gaussian, 1 and 1 but marks p3 and p4 NotSet, InitVisualization lines the
 * five parameter ports up on the left, and Work passes them all to cvSmooth on a new image. A
 * NotSet state among the counted inputs, or an absent image, yields a NotSet output instead.
 */
using System;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using Emgu.CV;
using Emgu.CV.CvEnum;
using System.Drawing;

namespace SoltaNor.Lib.OpenCV {
	/// <summary>
	/// Berechnet eine Weichzeichnung.
	/// Als Parameter werden das Bild, sowie die dazu verwendete Methode benötigt.
	/// Es wird das Ergebnisbild zurückgegeben
	/// </summary>
	[NodeInfo( "cvSmooth", "OpenCV", "Berechnet eine Weichzeichnung." )]
	public class NcvSmooth : VisualNode {
		private const SMOOTH_TYPE METHOD_DEF = SMOOTH_TYPE.CV_GAUSSIAN;
		/// <summary>
		/// For the Gaussian method p1 and p2 are the kernel width and height, so 1 and 1 give a 1x1
		/// kernel that leaves the image unchanged.
		/// </summary>
		private const int P1_DEF = 1;
		private const int P2_DEF = 1;
		/// <summary>
		/// For the Gaussian method, a p3 of 0 lets OpenCV derive the sigma from the kernel size,
		/// and a p4 of 0 reuses the horizontal sigma vertically.
		/// </summary>
		private const double P3_DEF = 0.0;
		private const double P4_DEF = 0.0;

		private readonly InPort
			iP, methodIP, p1IP, p2IP, p3IP, p4IP;
		private readonly OutPort
			oP;

		static NcvSmooth() {
			ImageConverter.Initialize();
		}

		public NcvSmooth()
			: base( true, false ) {

			iP = new InPort( this, "img", ImageTypeHelper.allTypes);
			methodIP = new InPort( this, "method", typeof( SMOOTH_TYPE ) );
			p1IP = new InPort( this, "p1", typeof( Int32 ) );
			p2IP = new InPort( this, "p2", typeof( Int32 ) );
			p3IP = new InPort( this, "p3", typeof( double ) );
			p4IP = new InPort( this, "p4", typeof( double ) );

			oP = new OutPort( this, "result", iP );

			AttachExtension( new InPortPersistenceExt() );
		}

		public override void OnInitPortDefaults() {
			base.OnInitPortDefaults();

			methodIP.UpdateToken( new Token( METHOD_DEF ) );
			p1IP.UpdateToken( new Token( P1_DEF ) );
			p2IP.UpdateToken( new Token( P2_DEF ) );
			p3IP.UpdateToken( new Token( TokenState.NotSet ));
			p4IP.UpdateToken( new Token( TokenState.NotSet ));
		}

		protected override void InitVisualization( NodeVisualization nVis ) {
			base.InitVisualization( nVis );
			methodIP.AttachExtension( new PortVisualization( PortOrientation.LEFT, 0 ) );
			p1IP.AttachExtension( new PortVisualization( PortOrientation.LEFT, 1 ) );
			p2IP.AttachExtension( new PortVisualization( PortOrientation.LEFT, 2 ) );
			p3IP.AttachExtension( new PortVisualization( PortOrientation.LEFT, 3 ) );
			p4IP.AttachExtension( new PortVisualization( PortOrientation.LEFT, 4 ) );
		}

		/// <summary>
		/// p3 and p4 are left out of the minimum state, so their NotSet defaults do not suppress
		/// the result.
		/// </summary>
		public override void Work( TokenSet ts ) {
			// This call comes before MinTokenState is read on the next line, so the state read
			// there already ignores p3 and p4.
			ts.ExcludeFromMinMaxCalculation( "p3", "p4" );
			TokenState state = ts.MinTokenState;
			IImage img; SMOOTH_TYPE method; int p1; int p2;
			double p3; double p4;

			Token imgToken = ts[iP];
			img = imgToken.GetValue<IImage>( null );
			Token methodToken = ts[methodIP];
			method = methodToken.GetValue<SMOOTH_TYPE>( METHOD_DEF );
			Token p1Token = ts[p1IP];
			p1 = p1Token.GetValue<Int32>( P1_DEF );
			Token p2Token = ts[p2IP];
			p2 = p2Token.GetValue<Int32>( P2_DEF );
			Token p3Token = ts[p3IP];
			p3 = p3Token.GetValue<double>( P3_DEF );
			p4 = ts[p4IP].GetValue<double>( P4_DEF );

			if (state != TokenState.NotSet && img != null) {
				IImage result = ImageTypeHelper.CreateImage(img);
				CvInvoke.cvSmooth( img.Ptr, result.Ptr, method, p1, p2, p3, p4 );
				oP.UpdateToken( result, state, ts.StreamOfSet, ts.IndexOfSet );
			}
			else
				oP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
		}
	}
}
