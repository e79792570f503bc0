/*
 * Converts float images or float matrices to 8-bit ones by mapping a value range linearly onto
 * 0..255. Work loads the parameter ports into fields through GrabInput and dispatches on the
 * source type. CalculateMatrix then scales every channel plane with those fields. Each bound comes
 * either from its inMin or inMax port or, when autoMin or autoMax is set, from the plane's own
 * extreme value found by CalculateBorders.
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
	public class N32To8 : VisualNode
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
		/// These are set by GrabInput on each Work and consumed by CalculateMatrix, so they reflect
		/// the current token set only after GrabInput.
		/// </summary>
		bool autoMin;
		bool autoMax;
		float inMin;
		float inMax = IN_MAX_DEF;

		public N32To8()
			: base( true, false )
		{
			srcIP = new InPort( this, "input", typeof( ARGBImage32 ), typeof( RGBImage32 ), typeof( Matrix<float> ) );
			// The dictionary pairs each accepted float type with the 8-bit type produced for it,
			// in line with the branches in Work.
			resOP = new OutPort( this, "output", new MappingOutPortDataTypeProvider( srcIP, new Dictionary<Type, Type>
			                                                                                {
			                                                                                    { typeof( ARGBImage32 ), typeof( ARGBImage ) },
			                                                                                    { typeof( RGBImage32 ), typeof( RGBImage ) },
			                                                                                    { typeof( Matrix<float> ), typeof( Matrix<byte> ) }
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

			// Valid default tokens mean an unconnected node uses the fixed range 0 to 1 with both
			// auto flags off.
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
			autoMin = ts[ autoMinIP ].GetValue<bool>( AUTO_MIN_DEF );
			autoMax = ts[ autoMaxIP ].GetValue<bool>( AUTO_MAX_DEF );
			inMin = ts[ inMinIP ].GetValue<float>( IN_MIN_DEF );
			inMax = ts[ inMaxIP ].GetValue<float>( IN_MAX_DEF );
		}

		public override void Work( TokenSet ts )
		{
			GrabInput( ts );
			// The output state is the set's minimum, so parameter tokens count toward it, not just
			// the source.
			TokenState state = ts.MinTokenState;
			Token srcT = ts[ srcIP ];

			// A NotSet source goes straight through with its own stream and index.
			if( srcT.State == TokenState.NotSet )
			{
				resOP.UpdateToken( srcT );
				return;
			}

			// The value's runtime type and the port's SupportedDataType must agree. If none of the
			// three branches fits, a NotSet token goes out at the set's stream and index.
			if( srcT.Value is Matrix<float> && srcIP.SupportedDataType == typeof( Matrix<float> ) )
			{
				resOP.UpdateToken( CalculateMatrix( srcT.GetValue<Matrix<float>>() ), state, srcT.Stream, srcT.Index );
				return;
			}

			if( srcT.Value is ARGBImage32 && srcIP.SupportedDataType == typeof( ARGBImage32 ) )
			{
				ARGBImage32 v = srcT.GetValue<ARGBImage32>();
				// Each channel gets its own range when auto bounds are on, because CalculateMatrix
				// scans one plane at a time.
				resOP.UpdateToken( new ARGBImage( CalculateMatrix( v.A ), CalculateMatrix( v.R ), CalculateMatrix( v.G ), CalculateMatrix( v.B ) ), state, srcT.Stream, srcT.Index );
				return;
			}

			if( srcT.Value is RGBImage32 && srcIP.SupportedDataType == typeof( RGBImage32 ) )
			{
				RGBImage32 v = srcT.GetValue<RGBImage32>();
				resOP.UpdateToken( new RGBImage( CalculateMatrix( v.R ), CalculateMatrix( v.G ), CalculateMatrix( v.B ) ), state, srcT.Stream, srcT.Index );
				return;
			}

			resOP.UpdateTokenNotSet( ts.StreamOfSet, ts.IndexOfSet );
		}

		Matrix<byte> CalculateMatrix( Matrix<float> source )
		{
			// These start values matter only if CalculateBorders runs, and each is used only when
			// its auto flag is set.
			float min = float.MaxValue;
			float max = float.MinValue;
			if( autoMax || autoMin )
				CalculateBorders( source, ref min, ref max );

			int w = source.Width;
			int h = source.Height;
			// The lower and upper bounds are picked independently of each other.
			float mnF = autoMin ? min : inMin;
			float mxF = autoMax ? max : inMax;
			// With the default range 0 to 1 the factor is 255, so 0.5 gives 127.5, which truncates
			// to 127. Equal bounds, or bounds differing only by float.Epsilon, give factor 0 and
			// an all-zero result. Reversed bounds give a negative factor, which inverts the
			// mapping.
			float scalefactor = Math.Abs( mxF - mnF ) > float.Epsilon ? ( 255f / ( mxF - mnF ) ) : 0;

			Matrix<byte> result = new Matrix<byte>( w, h );
			float[,] s = source;
			byte[,] r = result;

			for( int x = 0; x < w; x++ )
			{
				for( int y = 0; y < h; y++ )
				{
					// The clamp limits the value to 0..255 before the cast. With the defaults, 2
					// gives 510 and becomes 255, and -0.1 becomes 0.
					r[ x, y ] = (byte)Math.Min( byte.MaxValue, Math.Max( 0, ( s[ x, y ] - mnF ) * scalefactor ) );
				}
			}

			return result;
		}

		/// <summary>
		/// Scans every element and widens min and max in place. It relies on the caller seeding
		/// them with the extreme float values.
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
