/*
 * Splits a 16-bit matrix into sixteen byte matrices, one per bit, with each element set to 255
 * where that bit is set and 0 where it is not. Work allocates all the planes and fills them in
 * parallel, one column per iteration. It then publishes plane i on the port named "plane" + i,
 * with the source token's state, stream and index. A NotSet or null source instead sets every
 * plane port NotSet.
 */
using System;
using System.Threading.Tasks;
using SoltaNor.Core;
using SoltaNor.Types.Base;
using SoltaNor.Ext.Visual;

namespace SoltaNor.Lib.Imaging
{
	[ResourceNodeInfo( "Imaging" )]
	public class NBitPlanes16Bit : VisualNode
	{
		readonly InPort bitmapIP;
		readonly OutPort[] planesOP;

		public NBitPlanes16Bit()
			: base( true, false )
		{
			bitmapIP = new InPort( this, "source", typeof( Matrix<ushort> ) );

			// Port index equals bit index, so plane0 holds the least significant bit and plane15
			// the most significant.
			planesOP = new OutPort[ 16 ];
			for( int i = 0; i < planesOP.Length; i++ )
			{
				planesOP[ i ] = new OutPort( this, "plane" + i, typeof( Matrix<byte> ) );
			}
		}

		protected override void InitVisualization( NodeVisualization nVis )
		{
			for( int i = 0; i < planesOP.Length; i++ )
			{
				// Places the plane ports on the right side, ordered by bit index.
				planesOP[ i ].AttachExtension( new PortVisualization( PortOrientation.RIGHT, i ) );
			}
		}

		public override void Work( TokenSet ts )
		{
			Token bitmapT = ts[ bitmapIP ];
			// The value is read before the state is checked. The condition below also rejects a
			// null matrix, so either a NotSet state or a null value leads to the else branch.
			Matrix<ushort> bitmap = bitmapT.GetValue<Matrix<ushort>>();
			Matrix<byte>[] results = new Matrix<byte>[ 16 ];

			if( bitmapT.State > TokenState.NotSet && bitmap != null )
			{
				int width = bitmap.Width;
				int height = bitmap.Height;
				for( int i = 0; i < results.Length; i++ )
				{
					results[ i ] = new Matrix<byte>( width, height );
				}

				// Every iteration writes only column x of each plane, so parallel iterations never
				// touch the same element. All planes are allocated beforehand.
				Parallel.For( 0, width, x =>
				                        {
				                            for( int y = 0; y < height; y++ )
				                            {
				                                ushort pixel = bitmap[ x, y ];
				                                // Shift, mask to one bit, then multiply by 0xff.
				                                // Pixel 5 (binary 101) gives 255 in planes 0 and 2
				                                // and 0 in plane 1, while 0x8000 sets only plane 15.
				                                results[ 0 ][ x, y ] = (byte)( ( ( pixel >> 0 ) & 0x0001 ) * 0xff );
				                                results[ 1 ][ x, y ] = (byte)( ( ( pixel >> 1 ) & 0x0001 ) * 0xff );
				                                results[ 2 ][ x, y ] = (byte)( ( ( pixel >> 2 ) & 0x0001 ) * 0xff );
				                                results[ 3 ][ x, y ] = (byte)( ( ( pixel >> 3 ) & 0x0001 ) * 0xff );
				                                results[ 4 ][ x, y ] = (byte)( ( ( pixel >> 4 ) & 0x0001 ) * 0xff );
				                                results[ 5 ][ x, y ] = (byte)( ( ( pixel >> 5 ) & 0x0001 ) * 0xff );
				                                results[ 6 ][ x, y ] = (byte)( ( ( pixel >> 6 ) & 0x0001 ) * 0xff );
				                                results[ 7 ][ x, y ] = (byte)( ( ( pixel >> 7 ) & 0x0001 ) * 0xff );
				                                results[ 8 ][ x, y ] = (byte)( ( ( pixel >> 8 ) & 0x0001 ) * 0xff );
				                                results[ 9 ][ x, y ] = (byte)( ( ( pixel >> 9 ) & 0x0001 ) * 0xff );
				                                results[ 10 ][ x, y ] = (byte)( ( ( pixel >> 10 ) & 0x0001 ) * 0xff );
				                                results[ 11 ][ x, y ] = (byte)( ( ( pixel >> 11 ) & 0x0001 ) * 0xff );
				                                results[ 12 ][ x, y ] = (byte)( ( ( pixel >> 12 ) & 0x0001 ) * 0xff );
				                                results[ 13 ][ x, y ] = (byte)( ( ( pixel >> 13 ) & 0x0001 ) * 0xff );
				                                results[ 14 ][ x, y ] = (byte)( ( ( pixel >> 14 ) & 0x0001 ) * 0xff );
				                                results[ 15 ][ x, y ] = (byte)( ( ( pixel >> 15 ) & 0x0001 ) * 0xff );
				                            }
				                        } );

				for( int i = 0; i < planesOP.Length; i++ )
				{
					// This uses the source token's own state, not a minimum over the token set.
					planesOP[ i ].UpdateToken( results[ i ], bitmapT.State, bitmapT.Stream, bitmapT.Index );
				}
			}
			else
			{
				foreach( var item in planesOP )
					item.UpdateTokenNotSet( bitmapT.Stream, bitmapT.Index );
			}
		}
	}
}
