/*
 * Computes descriptive statistics of an 8-bit single-channel matrix and publishes each result on
 * its own output port. Work makes three passes over the pixels. The first builds the histogram,
 * extrema and sum, the second accumulates the second and fourth central moments, and the third
 * accumulates the third standardized moment. Entropy, the cumulative histogram with its 0–255
 * transfer table, and the modes are then derived from the stored histogram. Results live in
 * fields, and UpdateOutputs sends whatever the latest run with a non-null source left there.
 */
using System;
using System.Text;
using System.Collections.Generic;

using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Types.Base;
using SoltaNor.Types.Imaging;

namespace SoltaNor.Lib.Imaging {
	[ResourceNodeInfo( "Imaging" )]
	public class NStatistics8Bit : VisualNode {
		public NStatistics8Bit () : base( true, false ) {
			this.sourceIP = new InPort( this, "source", typeof( Matrix<byte> ) );
			this.distOP = new OutPort( this, "histogram", typeof( Vector<int> ) );
			this.akkuDistOP = new OutPort( this, "akkuHistogram", typeof( Vector<int> ) );
			this.akkuDistTransferOP = new OutPort( this, "akkuHistogramTransfer", typeof( Vector<byte> ) );
			this.countOP = new OutPort( this, "pixelCount", typeof( long ) );
			this.minOP = new OutPort( this, "minimum", typeof( byte ) );
			this.maxOP = new OutPort( this, "maximum", typeof( byte ) );
			this.spanOP = new OutPort( this, "spread", typeof( byte ) );
			this.meanOP = new OutPort( this, "meanValue", typeof( byte ) );
			this.sumOP = new OutPort( this, "sum", typeof( long ) );
			this.modiOP = new OutPort( this, "modes", typeof( byte[] ) );
			this.varianceOP = new OutPort( this, "variance", typeof( double ) );
			this.stdDevOP = new OutPort( this, "standardDeviation", typeof( double ) );
			this.obliquityOP = new OutPort( this, "obliquity", typeof( double ) );
			this.excessOP = new OutPort( this, "excess", typeof( double ) );
			this.entropyOP = new OutPort( this, "entropy", typeof( double ) );
		}

		#region NVIS
		/// <summary>
		/// Scalar results take right-side slots 0 to 10, while the modes array and the three
		/// 256-entry vectors sit at 50 and 100 to 102, apart from the scalars.
		/// </summary>
		protected override void InitVisualization ( NodeVisualization nVis ) {
			this.countOP.AttachExtension( new PortVisualization( PortOrientation.RIGHT, 0 ) );
			this.minOP.AttachExtension( new PortVisualization( PortOrientation.RIGHT, 1 ) );
			this.maxOP.AttachExtension( new PortVisualization( PortOrientation.RIGHT, 2 ) );
			this.spanOP.AttachExtension( new PortVisualization( PortOrientation.RIGHT, 3 ) );
			this.meanOP.AttachExtension( new PortVisualization( PortOrientation.RIGHT, 4 ) );
			this.sumOP.AttachExtension( new PortVisualization( PortOrientation.RIGHT, 5 ) );
			this.varianceOP.AttachExtension( new PortVisualization( PortOrientation.RIGHT, 6 ) );
			this.stdDevOP.AttachExtension( new PortVisualization( PortOrientation.RIGHT, 7 ) );
			this.obliquityOP.AttachExtension( new PortVisualization( PortOrientation.RIGHT, 8 ) );
			this.excessOP.AttachExtension( new PortVisualization( PortOrientation.RIGHT, 9 ) );
			this.entropyOP.AttachExtension( new PortVisualization( PortOrientation.RIGHT, 10 ) );
			this.modiOP.AttachExtension( new PortVisualization( PortOrientation.RIGHT, 50 ) );
			this.distOP.AttachExtension( new PortVisualization( PortOrientation.RIGHT, 100 ) );
			this.akkuDistOP.AttachExtension( new PortVisualization( PortOrientation.RIGHT, 101 ) );
			this.akkuDistTransferOP.AttachExtension( new PortVisualization( PortOrientation.RIGHT, 102 ) );
		}
		#endregion

		/// <summary>
		/// These fields are not reset when the source is null, so a later call with a null source
		/// but a set token sends these older values again.
		/// </summary>
		private Vector<int> dist;
		private Vector<int> akkuDist;
		private Vector<byte> akkuDistTransfer;
		private long count;
		private byte min;
		private byte max;
		private byte span;
		private byte[] modi;
		private long sum;
		private byte mean;
		private double variance;
		private double stdDev;
		private double obliquity;
		private double excess;
		private double entropy;

		private readonly InPort sourceIP;
		private readonly OutPort distOP;
		private readonly OutPort akkuDistOP;
		private readonly OutPort akkuDistTransferOP;
		private readonly OutPort countOP;
		private readonly OutPort minOP;
		private readonly OutPort maxOP;
		private readonly OutPort spanOP;
		private readonly OutPort modiOP;
		private readonly OutPort meanOP;
		private readonly OutPort sumOP;
		private readonly OutPort varianceOP;
		private readonly OutPort stdDevOP;
		private readonly OutPort obliquityOP;
		private readonly OutPort excessOP;
		private readonly OutPort entropyOP;

		public override void Work ( TokenSet ts ) {
			Token t = ts[this.sourceIP];
			Matrix<byte> source = t.GetValue<Matrix<byte>>( null );

			if ( source != null ) {
				int sourceWidth = source.Width;
				int sourceHeight = source.Height;
				// There is one bin per possible byte value, so a pixel value used as an index
				// always falls in range.
				Vector<int> localDist = new Vector<int>( 256, 0 );
				// The cast to long comes before the multiplication, so width times height cannot
				// overflow int.
				this.count = (long)sourceWidth * sourceHeight;
				double nCount = this.count;

				byte[,] ssource = source;
				int[] sdist = localDist;

				// Starting at the opposite extremes lets the first pixel replace both; on an empty
				// matrix they stay 255 and 0.
				this.min = 255;
				this.max = 0;
				this.sum = 0;

				for ( int i = 0 ; i < sourceWidth ; i++ )
				{
					for ( int j = 0 ; j < sourceHeight ; j++ )
					{
						byte color = ssource[i, j];

						sdist[color]++;

						if ( color < this.min )
							this.min = color;
						if ( color > this.max )
							this.max = color;

						this.sum += color;
					}
				}

				// On an empty matrix max - min is -255, which Math.Max clamps to 0 so
				// Convert.ToByte does not throw.
				this.span = Convert.ToByte( Math.Max( this.max - this.min, 0 ) );
				// Convert.ToByte rounds to nearest with ties to even, so a sum of 5 over 2 pixels
				// gives 2.5 and then 2. The later passes measure deviations from this rounded
				// byte, not from the exact mean.
				this.mean = Convert.ToByte( this.count == 0 ? 0.0 : this.sum / (double)this.count );

				double varianceBase = 0, excessBase = 0;
				for ( int i = 0 ; i < sourceWidth ; i++ )
				{
					for ( int j = 0 ; j < sourceHeight ; j++ )
					{
						double d = ssource[i, j] - this.mean;

						varianceBase += Math.Pow( d, 2 );
						excessBase += Math.Pow( d, 4 );
					}
				}

				// This is the sample variance with n - 1 as divisor; a single pixel gives 0/0,
				// which is NaN.
				this.variance = varianceBase / ( nCount - 1.0 );
				this.stdDev = Math.Sqrt( this.variance );
				// This is the fourth central moment over the squared second moment, both divided
				// by n rather than n - 1. A uniform image makes both zero and yields NaN.
				this.excess = ( excessBase / nCount ) / Math.Pow( varianceBase / nCount, 2 );

				double obliquityBase = 0;
				// When stdDev is 0 this reciprocal is infinity, and a zero deviation times it
				// gives NaN.
				double invStdDev = 1.0 / this.stdDev;
				for ( int i = 0 ; i < sourceWidth ; i++ )
				{
					for ( int j = 0 ; j < sourceHeight ; j++ )
					{
						double d = ssource[i, j] - this.mean;
						obliquityBase += Math.Pow( d * invStdDev, 3 );
					}
				}

				// The sum of cubed standardized deviations is scaled by n / ((n - 1)(n - 2)), so n
				// = 4 gives 4 / 6. Fewer than three pixels puts a zero in the denominator.
				this.obliquity = obliquityBase * ( nCount / ( ( nCount - 1.0 ) * ( nCount - 2.0 ) ) );

				// This must be assigned before the three calls below, which all read this.dist.
				this.dist = localDist;

				this.CalcEntropie();
				this.BuildAkkumHistogramm( sourceWidth * sourceHeight );
				this.BuildModi();
			}

			this.UpdateOutputs( t );
		}

		/// <summary>
		/// Every output token carries the source token's state, stream and index.
		/// </summary>
		private void UpdateOutputs ( Token t ) {
			TokenState state = t.State;
			Stream stream = t.Stream;
			long index = t.Index;

			// A NotSet source leaves every output NotSet at the same stream and index instead of
			// sending values.
			if ( t.State != TokenState.NotSet ) {
				this.distOP.UpdateToken( new Token( this.dist, state, stream, index ) );
				this.akkuDistOP.UpdateToken( new Token( this.akkuDist, state, stream, index ) );
				this.akkuDistTransferOP.UpdateToken( new Token( this.akkuDistTransfer, state, stream, index ) );
				this.countOP.UpdateToken( new Token( this.count, state, stream, index ) );
				this.minOP.UpdateToken( new Token( this.min, state, stream, index ) );
				this.maxOP.UpdateToken( new Token( this.max, state, stream, index ) );
				this.spanOP.UpdateToken( new Token( this.span, state, stream, index ) );
				this.meanOP.UpdateToken( new Token( this.mean, state, stream, index ) );
				this.sumOP.UpdateToken( new Token( this.sum, state, stream, index ) );
				this.varianceOP.UpdateToken( new Token( this.variance, state, stream, index ) );
				this.stdDevOP.UpdateToken( new Token( this.stdDev, state, stream, index ) );
				this.obliquityOP.UpdateToken( new Token( this.obliquity, state, stream, index ) );
				this.excessOP.UpdateToken( new Token( this.excess, state, stream, index ) );
				this.entropyOP.UpdateToken( new Token( this.entropy, state, stream, index ) );
				this.modiOP.UpdateToken( new Token( this.modi, state, stream, index ) );
			} else {
				this.distOP.UpdateTokenNotSet( stream, index );
				this.akkuDistOP.UpdateTokenNotSet( stream, index );
				this.akkuDistTransferOP.UpdateTokenNotSet( stream, index );
				this.countOP.UpdateTokenNotSet( stream, index );
				this.minOP.UpdateTokenNotSet( stream, index );
				this.maxOP.UpdateTokenNotSet( stream, index );
				this.spanOP.UpdateTokenNotSet( stream, index );
				this.meanOP.UpdateTokenNotSet( stream, index );
				this.sumOP.UpdateTokenNotSet( stream, index );
				this.varianceOP.UpdateTokenNotSet( stream, index );
				this.stdDevOP.UpdateTokenNotSet( stream, index );
				this.obliquityOP.UpdateTokenNotSet( stream, index );
				this.excessOP.UpdateTokenNotSet( stream, index );
				this.entropyOP.UpdateTokenNotSet( stream, index );
				this.modiOP.UpdateTokenNotSet( stream, index );
			}
		}

		/// <summary>
		/// Shannon entropy in nats is -Σ p ln p over the non-empty bins, with p = bin / count;
		/// skipping empty bins avoids 0 · ln 0, which would be NaN. With half the pixels at one
		/// value and half at another this gives ln 2 ≈ 0.693, and a uniform image gives 0.
		/// </summary>
		private void CalcEntropie () {
			double entropy = 0.0;

			for ( int i = 0, l = this.dist.Length ; i < l ; i++ ) {
				if ( this.dist[i] != 0 ) {
					double a = this.dist[i] / (double)this.count;
					entropy += a * Math.Log( a );
				}
			}

			this.entropy = -entropy;
		}

		/// <summary>
		/// Every bin whose count equals the largest count is collected in ascending value order, so
		/// ties yield several modes. On an empty matrix the largest count is 0, so all 256 values
		/// become modes.
		/// </summary>
		private void BuildModi () {
			int maxDist = 0;
			for ( int i = 0 ; i < this.dist.Length ; i++ ) {
				if ( this.dist.GetValue( i ) > maxDist )
					maxDist = this.dist.GetValue( i );
			}

			StringBuilder txt = new StringBuilder();
			List<byte> mods = new List<byte>();
			for ( int i = 0 ; i < this.dist.Length ; i++ ) {
				if ( maxDist == this.dist.GetValue( i ) ) {
					if ( mods.Count < 4 ) {
						if ( mods.Count > 0 )
							txt.Append( ", " );

						txt.Append( i.ToString() );
					} else if ( mods.Count == 4 )
						txt.Append( ",..." );

					mods.Add( (byte)i );
				}
			}
			this.modi = mods.ToArray();
		}

		/// <summary>
		/// The running sum of the histogram is scaled by 255 / cnt, so the last bin maps to 255.
		/// With 4 pixels, one at 0 and three at 128, the sum is 1 for bins 0–127 and 4 from 128 on,
		/// giving transfer values 64 (63.75 rounded) and 255. When cnt is 0 both vectors stay all
		/// zero.
		/// </summary>
		private void BuildAkkumHistogramm ( int cnt ) {
			Vector<int> akkumDist = new Vector<int>( 256, 0 );
			Vector<byte> akkumoutDist = new Vector<byte>( 256, (byte)0 );

			if ( cnt != 0 )
			{
				int dist = 0;

				const float cf = 255f;
				float h = cf / cnt;

				for ( int i = 0 ; i < this.dist.Length ; i++ )
				{
					dist += this.dist.GetValue( i );
					akkumDist[i] = dist;
					akkumoutDist[i] = Convert.ToByte( h * dist );
				}
			}

			this.akkuDist = akkumDist;
			this.akkuDistTransfer = akkumoutDist;
		}
	}
}
