/*
 * Clamps an image from above: each output pixel is the smaller of the input pixel and a scalar
 * taken from a second port. OnInitPortDefaults seeds that port with VALUE_DEF and
 * InitVisualization places it on the left; Work builds a new image of the same kind, fills it via
 * cvMinS and emits it, or emits a NotSet token when the image is absent or any input is NotSet.
 */
using System;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using Emgu.CV;
using Emgu.CV.CvEnum;
using System.Drawing;
using Emgu.CV.Structure;

namespace SoltaNor.Lib.OpenCV {
	/// <summary>
	/// Berechnet das Minimum zwischen einem Bild und einem Skalar.
	/// Als Parameter wird das Bild, sowie der zu vergleichende Skalarwert benötigt.
	/// Es wird das Ergebnisbild zurückgegeben
	/// </summary>
	[NodeInfo( "cvMinS", "OpenCV", "Berechnet das Minimum zwischen einem Bild und einem Skalar.")]
	public class NcvMinS : VisualNode {
		/// <summary>
		/// With 0.5, a float pixel of 0.2 stays 0.2 while a pixel of 0.8 becomes 0.5.
		/// </summary>
		private const double VALUE_DEF = 0.5;

		private readonly InPort
			iP, valueIP;
		private readonly OutPort
			oP;

		static NcvMinS() {
			ImageConverter.Initialize();
		}

		public NcvMinS()
			: base( true, false ) {

			// Only these four single-channel element types are accepted on the image port.
			iP = new InPort( this, "img", new Type[]{
					typeof(Image<Gray, Byte>),
					typeof(Image<Gray,Single>),
					typeof(Image<Gray,double>),
					typeof(Image<Gray, SByte>)});
			valueIP = new InPort( this, "value", typeof( double ) );

			oP = new OutPort( this, "result", iP );

			AttachExtension( new InPortPersistenceExt() );
		}

		public override void OnInitPortDefaults() {
			base.OnInitPortDefaults();

			valueIP.UpdateToken( new Token( VALUE_DEF ) );
		}

		protected override void InitVisualization( NodeVisualization nVis ) {
			base.InitVisualization( nVis );
			valueIP.AttachExtension( new PortVisualization( PortOrientation.LEFT, 0 ) );
		}

		public override void Work( TokenSet ts ) {
			TokenState state = ts.MinTokenState;
			IImage img; double value;

			Token imgToken = ts[iP];
			img = imgToken.GetValue<IImage>( null );
			value = ts[valueIP].GetValue<double>( VALUE_DEF );

			if (state != TokenState.NotSet && img != null) {
				IImage result = ImageTypeHelper.CreateImage(img);
				CvInvoke.cvMinS( img.Ptr, value, result.Ptr );
				oP.UpdateToken( result, state, ts.StreamOfSet, ts.IndexOfSet );
			}
			else
				oP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
		}
	}
}
