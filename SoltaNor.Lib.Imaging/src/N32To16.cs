/*
 * Converts float images or float matrices to 16-bit ones by mapping a value range linearly onto
 * 0..65535. Work first copies the four parameter ports into fields through GrabInput, then
 * dispatches on the source token's type. CalculateMatrix converts each channel plane using those
 * fields. The range comes from the inMin and inMax ports, or separately for each bound from the
 * plane's own minimum or maximum, which CalculateBorders finds when autoMin or autoMax is set.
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
	public class N32To16 : VisualNode
	{
		const bool AUTO_MIN_DEF = false;
		const bool AUTO_MAX_DEF = false;
		const float IN_MIN_DEF = 0;
		const float IN_MAX_DEF = 1;

		readonly InPort srcIP;
		readonly OutPort resOP;
		readonly InPort autoMinIP;
		readonly InPort autoMaxIP;
		readonly InPort inMinIP;
		readonly InPort inMaxIP;

		/// <summary>
		/// Written by GrabInput at the start of every Work and read by CalculateMatrix, so these
		/// hold the parameters of the current call only after GrabInput has run.
		/// </summary>
		bool autoMin;
		bool autoMax;
		float inMin;
		float inMax = IN_MAX_DEF;

		public N32To16()
			: base( true, false )
		{
			srcIP = new InPort( this, "input", typeof( ARGBImage32 ), typeof( RGBImage32 ), typeof( Matrix<float> ) );
			// Each accepted input type is paired with the 16-bit type emitted for it, matching the
			// three branches in Work.
			resOP = new OutPort( this, "output", new MappingOutPortDataTypeProvider( srcIP, new Dictionary<Type, Type>
			                                                                               {
			                                                                                   { typeof( ARGBImage32 ), typeof( ARGBImage16 ) },
			                                                                                   { typeof( RGBImage32 ), typeof( RGBImage16 ) },
			                                                                                   { typeof( Matrix<float> ), typeof( Matrix<ushort> ) }
			                                                                               } ) );

			autoMinIP = new InPort( this, "autoMin", typeof( bool ) );
			autoMaxIP = new InPort( this, "autoMax", typeof( bool ) );
			inMinIP = new InPort( this, "inMin", typeof( float ) );
			inMaxIP = new InPort( this, "inMax", typeof( float ) );
			AttachExtension( new InPortPersistenceExt() );
		}

		public override void OnInitPortDefaults()
		{
			base.OnInitPortDefaults();

			// Seeds the parameter ports with Valid tokens, so an unconnected node starts with
			// automatic bounds off and a fixed range of 0 to 1.
			autoMinIP.UpdateToken( new Token( AUTO_MIN_DEF, TokenState.Valid ) );
			autoMaxIP.UpdateToken( new Token( AUTO_MAX_DEF, TokenState.Valid ) );
			inMinIP.UpdateToken( new Token( IN_MIN_DEF, TokenState.Valid ) );
			inMaxIP.UpdateToken( new Token( IN_MAX_DEF, TokenState.Valid ) );
		}

		protected override void InitVisualization( NodeVisualization nVis )
		{
			autoMinIP.AttachExtension( new PortVisualization( PortOrientation.LEFT, 1 ) );
			autoMaxIP.AttachExtension( new PortVisualization( PortOrientation.LEFT, 2 ) );
			inMinIP.AttachExtension( new PortVisualization( PortOrientation.LEFT, 3 ) );
			inMaxIP.AttachExtension( new PortVisualization( PortOrientation.LEFT, 4 ) );
		}

		void GrabInput( TokenSet ts )
		{
			// The same defaults as OnInitPortDefaults are passed to GetValue.
			autoMin = ts[ autoMinIP ].GetValue<bool>( AUTO_MIN_DEF );
			autoMax = ts[ autoMaxIP ].GetValue<bool>( AUTO_MAX_DEF );
			inMin = ts[ inMinIP ].GetValue<float>( IN_MIN_DEF );
			inMax = ts[ inMaxIP ].GetValue<float>( IN_MAX_DEF );
		}

		public override void Work( TokenSet ts )
		{
			GrabInput( ts );
			// The result is tagged with the set's MinTokenState, so the parameter tokens influence
			// the output state as well as the source.
			TokenState state = ts.MinTokenState;
			Token srcT = ts[ srcIP ];

			// A NotSet source is forwarded as is, keeping its stream and index.
			if( srcT.State == TokenState.NotSet )
			{
				resOP.UpdateToken( srcT );
				return;
			}

			// Both the runtime value and the port's SupportedDataType must match. When no branch
			// matches, the output is set NotSet at the set's stream and index.
			if( srcT.Value is Matrix<float> && srcIP.SupportedDataType == typeof( Matrix<float> ) )
			{
				resOP.UpdateToken( CalculateMatrix( srcT.GetValue<Matrix<float>>() ), state, srcT.Stream, srcT.Index );
				return;
			}

			if( srcT.Value is ARGBImage32 && srcIP.SupportedDataType == typeof( ARGBImage32 ) )
			{
				ARGBImage32 v = srcT.GetValue<ARGBImage32>();
				// Each channel is scaled on its own, so with automatic bounds the channels of one
				// image can get different ranges.
				resOP.UpdateToken( new ARGBImage16( CalculateMatrix( v.A ), CalculateMatrix( v.R ), CalculateMatrix( v.G ), CalculateMatrix( v.B ) ), state, srcT.Stream, srcT.Index );
				return;
			}

			if( srcT.Value is RGBImage32 && srcIP.SupportedDataType == typeof( RGBImage32 ) )
			{
				RGBImage32 v = srcT.GetValue<RGBImage32>();
				resOP.UpdateToken( new RGBImage16( CalculateMatrix( v.R ), CalculateMatrix( v.G ), CalculateMatrix( v.B ) ), state, srcT.Stream, srcT.Index );
				return;
			}

			resOP.UpdateTokenNotSet( ts.StreamOfSet, ts.IndexOfSet );
		}

		Matrix<ushort> CalculateMatrix( Matrix<float> source )
		{
			// These start values are replaced by CalculateBorders only when an auto flag is set,
			// and are used only for the bound whose flag is on.
			float min = float.MaxValue;
			float max = float.MinValue;
			if( autoMax || autoMin )
				CalculateBorders( source, ref min, ref max );

			int w = source.Width;
			int h = source.Height;
			// Bounds are chosen independently: autoMin alone maps the plane's smallest value to 0
			// while still using inMax as the top.
			float mnF = autoMin ? min : inMin;
			float mxF = autoMax ? max : inMax;
			// With the defaults 0 and 1 the factor is 65535, so 0.5 gives 32767.5, which the cast
			// truncates to 32767. Bounds that differ by zero or by float.Epsilon give a factor of
			// 0, and then every value maps to 0. An upper bound below the lower one gives a
			// negative factor and a reversed mapping.
			float scalefactor = Math.Abs( mxF - mnF ) > float.Epsilon ? ( ushort.MaxValue / ( mxF - mnF ) ) : 0;

			Matrix<ushort> result = new Matrix<ushort>( w, h );
			float[,] s = source;
			ushort[,] r = result;

			for( int x = 0; x < w; x++ )
			{
				for( int y = 0; y < h; y++ )
				{
					// The clamp keeps out-of-range values inside ushort before the cast. With the
					// defaults, 1.5 gives 98302.5 and becomes 65535, and -0.2 becomes 0.
					r[ x, y ] = (ushort)Math.Min( ushort.MaxValue, Math.Max( 0, ( s[ x, y ] - mnF ) * scalefactor ) );
				}
			}
			return result;
		}

		/// <summary>
		/// Widens min and max in place over every element. The caller seeds them with
		/// float.MaxValue and float.MinValue so that the first element always replaces them.
		/// </summary>
		static void CalculateBorders( Matrix<float> m, ref float min, ref float max )
		{
			int width = m.Width;
			int height = m.Height;
			float[,] sourcePixel = m;

			for( int x = 0; x < width; x++ )
			{
				for( int y = 0; y < height; y++ )
				{
					float v = sourcePixel[ x, y ];
					min = Math.Min( min, v );
					max = Math.Max( max, v );
				}
			}
		}
	}
}
