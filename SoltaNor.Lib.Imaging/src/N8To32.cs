/*
 * Converts 8-bit images or byte matrices to float planes by scaling each value by 1/255, which
 * maps 0..255 onto 0..1. Work dispatches on the source type exactly as the other converters do,
 * applies CalculateMatrix to each channel plane and wraps the results in the float image type.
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
	public class N8To32 : VisualNode
	{
		readonly InPort srcIP;
		readonly OutPort resOP;

		public N8To32()
			: base( true, false )
		{
			srcIP = new InPort( this, "input", typeof( ARGBImage ), typeof( RGBImage ), typeof( Matrix<byte> ) );
			// Each accepted 8-bit type is paired with the float type that the matching branch in
			// Work creates.
			resOP = new OutPort( this, "output", new MappingOutPortDataTypeProvider( srcIP, new Dictionary<Type, Type>
																							{
																							    { typeof( ARGBImage ), typeof( ARGBImage32 ) },
																							    { typeof( RGBImage ), typeof( RGBImage32 ) },
																							    { typeof( Matrix<byte> ), typeof( Matrix<float> ) }
																							} ) );
		}

		public override void Work( TokenSet ts )
		{
			// The output state is the minimum over all tokens in the set.
			TokenState state = ts.MinTokenState;
			Token srcT = ts[ srcIP ];

			if( srcT.State == TokenState.NotSet )
			{
				resOP.UpdateToken( srcT );
				return;
			}

			// A branch runs only when the runtime value and the port's SupportedDataType agree;
			// otherwise control falls through to the NotSet output.
			if( srcT.Value is Matrix<byte> && srcIP.SupportedDataType == typeof( Matrix<byte> ) )
			{
				resOP.UpdateToken( CalculateMatrix( srcT.GetValue<Matrix<byte>>() ), state, srcT.Stream, srcT.Index );
				return;
			}

			if( srcT.Value is ARGBImage && srcIP.SupportedDataType == typeof( ARGBImage ) )
			{
				ARGBImage v = srcT.GetValue<ARGBImage>();
				resOP.UpdateToken( new ARGBImage32( CalculateMatrix( v.A ), CalculateMatrix( v.R ), CalculateMatrix( v.G ), CalculateMatrix( v.B ) ), state, srcT.Stream, srcT.Index );
				return;
			}

			if( srcT.Value is RGBImage && srcIP.SupportedDataType == typeof( RGBImage ) )
			{
				RGBImage v = srcT.GetValue<RGBImage>();
				resOP.UpdateToken( new RGBImage32( CalculateMatrix( v.R ), CalculateMatrix( v.G ), CalculateMatrix( v.B ) ), state, srcT.Stream, srcT.Index );
				return;
			}

			resOP.UpdateTokenNotSet( ts.StreamOfSet, ts.IndexOfSet );
		}

		static Matrix<float> CalculateMatrix( Matrix<byte> source )
		{
			int bmW = source.Width;
			int bmH = source.Height;
			Matrix<float> t = new Matrix<float>( bmW, bmH );

			byte[,] sourcePixel = source;
			float[,] targetPixel = t;

			for( int x = 0; x < bmW; x++ )
			{
				for( int y = 0; y < bmH; y++ )
				{
					// 0 gives 0 and 255 gives about 1. Multiplying by the precomputed reciprocal
					// can differ from a true division by 255 in the last bit.
					targetPixel[ x, y ] = sourcePixel[ x, y ] * ( 1f / 255f );
				}
			}

			return t;
		}
	}
}
