/*
 * Draws a one-dimensional numeric vector as a chart into a 24-bit bitmap, sends it as an RGBImage,
 * and shows the plot area of the same bitmap inside the node. Work converts the vector input to
 * doubles and reads caption, height, autoMin and drawMode, falling back on the same constants
 * OnInitPortDefaults puts on those ports. It then scales each value to a pixel height and draws
 * bars or a line, followed by labels and axis lines. The bitmap is kept in a field that
 * PaintCustomArea reads on the repaint Work requests at its end.
 */
using System;
using System.Globalization;
using SoltaNor.Core;
using SoltaNor.Types.Base;
using SoltaNor.Model;
using SoltaNor.Ext.Visual;
using SoltaNor.Types.Imaging;
using SoltaNor.Types.Converter;

using BasicGraphic = System.Drawing;
using BasicDrawing = System.Drawing.Drawing2D;
using BasicImaging = System.Drawing.Imaging;

namespace SoltaNor.Lib.Imaging {
	[ ResourceNodeInfo( "Imaging" ) ]
	public class NVisualGraph : VisualNode
	{
		private static readonly String CAPTION_DEF = Properties.Resources.NLineChart_DefCaption;
		private const int HEIGHT_DEF = 200;
		private const DrawModes DRAW_MODE_DEF = DrawModes.Line;
		private const bool MOVING_MIN_DEF = true;


		public enum DrawModes
		{
			Line,
			Filled,
			Gradient
		}

		public NVisualGraph()
			: base( true, false )
		{
			// The vector port accepts six element types, and ConvertDistribution turns any of them
			// into doubles.
			this.distIP = new InPort( this, "vector", typeof( IMDO<double> ), typeof( IMDO<float> ), 
															typeof( IMDO<Int64> ), typeof( IMDO<Int32> ),
															typeof( IMDO<Int16> ), typeof( IMDO<Byte> ) );
			this.captionIP = new InPort( this, "caption", typeof( string ) ) { IsMandatory = false };
			this.heightIP = new InPort( this, "height", typeof( Int32 ) ) { IsMandatory = false };
			this.mminIP = new InPort( this, "autoMin", typeof( bool ) ) { IsMandatory = false };
			this.drawModeIP = new InPort(this, "drawMode", typeof(DrawModes)) { IsMandatory = false };
			this.bitmapOP = new OutPort( this, "graph", typeof( RGBImage ) );
			this.backColor = BasicGraphic.Color.White;
			this.foreColor = BasicGraphic.Color.Black;
			this.AttachExtension( new InPortPersistenceExt() );
		}
		public override void OnInitPortDefaults() {
			base.OnInitPortDefaults();
			this.captionIP.UpdateToken(new Token(CAPTION_DEF));
			this.heightIP.UpdateToken(new Token(HEIGHT_DEF));
			this.drawModeIP.UpdateToken(new Token(DRAW_MODE_DEF));
			this.mminIP.UpdateToken(new Token(MOVING_MIN_DEF));
		}

		#region NVIS
		protected override void InitVisualization( NodeVisualization nVis ) {
			nVis.ClientWidth = 128;
			nVis.ClientHeight = 64;
			nVis.ShowName = false;
			this.distIP.AttachExtension( new PortVisualization( PortOrientation.LEFT, 0 ) );
			this.captionIP.AttachExtension( new PortVisualization( PortOrientation.LEFT, 10 ) );
			this.heightIP.AttachExtension( new PortVisualization( PortOrientation.LEFT, 11 ) );
			this.mminIP.AttachExtension( new PortVisualization( PortOrientation.LEFT, 12 ) );
            this.drawModeIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 13));
		}
		#endregion

		private IMDO<double> dist;

		private BasicGraphic.Bitmap bmp;
		private String caption;
		private int height;
		private readonly BasicGraphic.Color backColor;
		private readonly BasicGraphic.Color foreColor;

		private readonly InPort distIP;
		private readonly InPort captionIP;
		private readonly InPort heightIP;
		private readonly InPort mminIP;
        private readonly InPort drawModeIP;
		private readonly OutPort bitmapOP;

		DrawModes drawMode;
		/// <summary>
		/// These are pixel margins around the plot: the left one holds the min and max labels and
		/// the bottom one the axis labels. Sample i lands at x = LEFT_DISTANCE + i.
		/// </summary>
		private const int LEFT_DISTANCE = 50;
		private const int BOTTOM_DISTANCE = 18;
		private const int RIGHT_DISTANCE = 8;
		private bool movingMin;
		

		/// <summary>
		/// dist becomes null when the port reports no SupportedDataType or no element type comes
		/// from it. Otherwise MDOConverter converts the token value from that element type to
		/// Double, and the result is cast to IMDO&lt;double&gt;.
		/// </summary>
		private void ConvertDistribution ( Token distT ) {
			if ( this.distIP.SupportedDataType == null )
			{
				this.dist = null;
				return;
			}
			Type distType = MDOConverter.GetFirstGenericParameter( this.distIP.SupportedDataType );
			if ( distType != null )
				this.dist = (IMDO<double>)MDOConverter.Convert( MDOConverter.GetNumericConst( distType ), NumericDataType.Double, distT.Value );
			else this.dist = null;
		}

		public override void Work ( TokenSet ts ) {
			TokenState filterState = ts.MinTokenState;
			Token distT = ts[this.distIP];

			// The lowest state over all inputs decides; if it is NotSet only the NotSet marker
			// goes out, though a repaint is still requested.
			if ( filterState == TokenState.NotSet )
				this.bitmapOP.UpdateTokenNotSet( distT.Stream, distT.Index );
			else
			{
				this.ConvertDistribution( distT );

				// When conversion gives null nothing is drawn, and the bitmap left from the
				// previous run is sent again.
				if ( this.dist != null )
				{
					this.height = ts[this.heightIP].GetValue( HEIGHT_DEF );
					this.caption = ts[this.captionIP].GetValue( CAPTION_DEF );
					this.movingMin = ts[this.mminIP].GetValue( MOVING_MIN_DEF );
                    this.drawMode = ts[this.drawModeIP].GetValue(DRAW_MODE_DEF);

					int visualHeight = this.height;
					int length = this.dist.GetSize( 1 );

					// The bitmap has one column per sample plus both side margins, and the
					// requested height plus the bottom strip. For example, 256 samples at height
					// 200 give a 314 × 218 bitmap.
					this.bmp = new BasicGraphic.Bitmap( length + LEFT_DISTANCE + RIGHT_DISTANCE, visualHeight + BOTTOM_DISTANCE, BasicImaging.PixelFormat.Format24bppRgb );
					BasicGraphic.Graphics gw = BasicGraphic.Graphics.FromImage( this.bmp );
					BasicGraphic.Pen foreForDrawing = new BasicGraphic.Pen( this.foreColor );
					BasicGraphic.Brush foreForFilling = new BasicGraphic.SolidBrush( this.foreColor );
					BasicGraphic.Font font = new BasicGraphic.Font( "Tahoma", 8f );

					gw.Clear( this.backColor );

					// With autoMin the axis starts at the data minimum; otherwise it starts at 0,
					// and negative samples are clamped to 0 below.
					double min = this.movingMin ? NumericTools.Min<double>( this.dist ) : 0.0;
					double max = NumericTools.Max<double>( this.dist );
					double divisor = max - min;

					float[] distReal = new float[length];
					for ( int i = 0 ; i < length ; i++ )
					{
						double pVal = this.dist.GetValue( i );
						if ( !this.movingMin && pVal < 0.0 )
							pVal = 0.0;
						// The scaled height is truncated to a whole pixel: min 0, max 10, value 5
						// and height 200 give 100, drawn from y = 100.
						distReal[i] = (int)( ( pVal - min ) / divisor * visualHeight );
					}

					for ( int i = 0 ; i < length ; i++ ) {
						// Only samples above the baseline are drawn. In Line mode a segment from
						// sample i - 1 is drawn only when sample i itself is above the baseline.
						if ( distReal[i] > 0 ) {
                            if (this.drawMode == DrawModes.Line) {
                                if (i > 0)
                                    gw.DrawLine(foreForDrawing, LEFT_DISTANCE + i - 1, visualHeight - distReal[i - 1], LEFT_DISTANCE + i, visualHeight - distReal[i]);
                            } else if (this.drawMode == DrawModes.Filled) {
                                gw.FillRectangle(foreForFilling, LEFT_DISTANCE + i, visualHeight - distReal[i], 1, distReal[i]);
                            } else if (this.drawMode == DrawModes.Gradient) {
                                // Each column gets its own brush running from the back color at
                                // the baseline to the fore color at its top, so every bar spans
                                // the full gradient whatever its height.
                                using (BasicDrawing.LinearGradientBrush gradBrush = new BasicDrawing.LinearGradientBrush(new BasicGraphic.PointF(0.0f, visualHeight), new BasicGraphic.PointF(0.0f, visualHeight - distReal[i]), this.backColor, this.foreColor)) {
                                    gw.FillRectangle(gradBrush, LEFT_DISTANCE + i, visualHeight - distReal[i], 1, distReal[i]);
                                }
                            }
                        }
                    }

					// The max label sits top-left and the min label near the bottom of the left
					// margin, with 0, the caption and the last index along the bottom strip at
					// fixed offsets.
					gw.DrawString( max.ToString( CultureInfo.CurrentUICulture ), font, foreForFilling, 2, 2 );
					gw.DrawString( min.ToString( CultureInfo.CurrentUICulture ), font, foreForFilling, 2, visualHeight - BOTTOM_DISTANCE );
					gw.DrawString( 0.ToString( CultureInfo.CurrentUICulture ), font, foreForFilling, 52, visualHeight + 2 );
					gw.DrawString( this.caption, font, foreForFilling, 108, visualHeight + 2 );
					gw.DrawString( ( this.dist.GetSize( 1 ) - 1 ).ToString( CultureInfo.CurrentUICulture ), font, foreForFilling, LEFT_DISTANCE + length - 30, visualHeight + 2 );

					// A baseline runs across the full width, with vertical lines just left of the
					// first sample and just right of the last.
					gw.DrawLine( foreForDrawing, 0, visualHeight, length + LEFT_DISTANCE + RIGHT_DISTANCE, visualHeight );
					gw.DrawLine( foreForDrawing, LEFT_DISTANCE - 1, 0, LEFT_DISTANCE - 1, visualHeight + BOTTOM_DISTANCE );
					gw.DrawLine( foreForDrawing, LEFT_DISTANCE + length, 0, LEFT_DISTANCE + length, visualHeight + BOTTOM_DISTANCE );

					// The bitmap itself stays in bmp for output and painting.
					gw.Dispose();
					foreForDrawing.Dispose();
					foreForFilling.Dispose();
					font.Dispose();
				}

				this.bitmapOP.UpdateToken( new Token( new RGBImage( this.bmp ), filterState, distT.Stream, distT.Index ) );
			}
			this.SafeRepaintCustomArea();
		}

		protected override void PaintCustomArea( BasicGraphic.Graphics g, BasicGraphic.RectangleF area, IPaintProperties pp ) {
			if ( this.bmp != null ) {
				g.InterpolationMode = BasicDrawing.InterpolationMode.HighQualityBicubic;
				// Only the plot region is copied, leaving out all three margins, and it is scaled
				// into the node's area.
				g.DrawImage( this.bmp, area, new BasicGraphic.RectangleF( LEFT_DISTANCE, 0, this.bmp.Width - LEFT_DISTANCE -RIGHT_DISTANCE, this.bmp.Height - BOTTOM_DISTANCE ), BasicGraphic.GraphicsUnit.Pixel );
			} else {
				// Before the first drawing there is no bitmap, so a red cross marks the area.
				BasicGraphic.Pen errorPen = new BasicGraphic.Pen( BasicGraphic.Color.Red, 1 );
				g.DrawLine( errorPen, area.X, area.Y, area.X + area.Width, area.Y + area.Height );
				g.DrawLine( errorPen, area.X + area.Width, area.Y, area.X, area.Y + area.Height );
				errorPen.Dispose();
			}
		}
	}
}
