/*
 * Widens 8-bit images or byte matrices to 16 bits by moving each value into the high byte, with no
 * parameters. Work dispatches on the source type and runs CalculateMatrix on each channel plane,
 * then builds the matching 16-bit image. A NotSet source is forwarded as is, and an unmatched type
 * yields a NotSet output.
 */
using System;
using System.Collections.Generic;
using SoltaNor.Core;
using SoltaNor.Types.Base;
using SoltaNor.Types.Imaging;
using SoltaNor.Ext.Visual;

namespace SoltaNor.Lib.Imaging
{
	[ResourceNodeInfo( "Imaging" )]
	public class N8To16 : VisualNode
	{
		readonly InPort srcIP;
		readonly OutPort resOP;

		public N8To16()
			: base( true, false )
		{
			srcIP = new InPort( this, "input", typeof( ARGBImage ), typeof( RGBImage ), typeof( Matrix<byte> ) );
			// Each accepted 8-bit type is paired with the 16-bit type produced by the matching
			// branch in Work.
			resOP = new OutPort( this, "output", new MappingOutPortDataTypeProvider( srcIP, new Dictionary<Type, Type>
			                                                                                {
			                                                                                    { typeof( ARGBImage ), typeof( ARGBImage16 ) },
			                                                                                    { typeof( RGBImage ), typeof( RGBImage16 ) },
			                                                                                    { typeof( Matrix<byte> ), typeof( Matrix<ushort> ) }
			                                                                                } ) );
		}

		public override void Work( TokenSet ts )
		{
			// The result carries the lowest state across the token set.
			TokenState state = ts.MinTokenState;
			Token srcT = ts[ srcIP ];

			if( srcT.State == TokenState.NotSet )
			{
				resOP.UpdateToken( srcT );
				return;
			}

			// Both the value's type and the port's SupportedDataType have to match before a branch
			// runs.
			if( srcT.Value is Matrix<byte> && srcIP.SupportedDataType == typeof( Matrix<byte> ) )
			{
				resOP.UpdateToken( CalculateMatrix( srcT.GetValue<Matrix<byte>>() ), state, srcT.Stream, srcT.Index );
				return;
			}

			if( srcT.Value is ARGBImage && srcIP.SupportedDataType == typeof( ARGBImage ) )
			{
				ARGBImage v = srcT.GetValue<ARGBImage>();
				resOP.UpdateToken( new ARGBImage16( CalculateMatrix( v.A ), CalculateMatrix( v.R ), CalculateMatrix( v.G ), CalculateMatrix( v.B ) ), state, srcT.Stream, srcT.Index );
				return;
			}

			if( srcT.Value is RGBImage && srcIP.SupportedDataType == typeof( RGBImage ) )
			{
				RGBImage v = srcT.GetValue<RGBImage>();
				resOP.UpdateToken( new RGBImage16( CalculateMatrix( v.R ), CalculateMatrix( v.G ), CalculateMatrix( v.B ) ), state, srcT.Stream, srcT.Index );
				return;
			}

			// Reached when no branch matched; the output is NotSet at the set's stream and index.
			resOP.UpdateTokenNotSet( ts.StreamOfSet, ts.IndexOfSet );
		}

		static Matrix<ushort> CalculateMatrix( Matrix<byte> source )
		{
			int width = source.Width;
			int height = source.Height;
			Matrix<ushort> t = new Matrix<ushort>( width, height );

			byte[,] sourcePixel = source;
			ushort[,] targetPixel = t;

			for( int x = 0; x < width; x++ )
			{
				for( int y = 0; y < height; y++ )
				{
					// Examples: 255 becomes 65280, 1 becomes 256 and 0 stays 0. The low byte is
					// always zero, so 65535 is never produced.
					targetPixel[ x, y ] = (ushort)( sourcePixel[ x, y ] << 8 );
				}
			}
			return t;
		}
	}
}
