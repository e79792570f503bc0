/*
 * Type providers for output ports that give one data type, chosen by bit depth: ARGB or RGB. Each
 * starts at Low8Bit and gets its type from ColorTools. A new Precision value replaces
 * SupportedDataType and then raises SupportedDataTypeChanged. Setting the same value changes
 * nothing and raises no event.
 */
using System;
using SoltaNor.Core;
using SoltaNor.Types.Imaging;

namespace SoltaNor.Lib.Imaging
{
    class PrecisionARGBOutPortDataTypeProvider : IOutPortDataTypeProvider, IVariablePrecisionUnit
    {
        private BitDepth precision;

        public PrecisionARGBOutPortDataTypeProvider()
        {
            precision = BitDepth.Low8Bit;

            // Set in the constructor, so the property holds the 8-bit type before any precision
            // change.
            SupportedDataType = ColorTools.GetARGBType(precision);
        }

        public BitDepth Precision
        {
            get { return precision; }
            set
            {
                // Returning early on an equal value avoids a change event that would not change
                // the type.
                if (value == precision)
                {
                    return;
                }

                precision = value;

                SupportedDataType = ColorTools.GetARGBType(precision);

                // The event comes after the new type is stored, so a handler reads the updated
                // SupportedDataType.
                if (SupportedDataTypeChanged != null)
                {
                    SupportedDataTypeChanged(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler SupportedDataTypeChanged;

        public Type SupportedDataType
        {
            get;
            private set;
        }
    }

    class PrecisionRGBOutPortDataTypeProvider : IOutPortDataTypeProvider, IVariablePrecisionUnit
    {
        private BitDepth precision;

        public PrecisionRGBOutPortDataTypeProvider()
        {
            precision = BitDepth.Low8Bit;

            // Same as the ARGB provider, but with the RGB type for the chosen bit depth.
            SupportedDataType = ColorTools.GetRGBType(precision);
        }

        public BitDepth Precision
        {
            get { return precision; }
            set
            {
                if (value == precision)
                {
                    return;
                }

                precision = value;

                SupportedDataType = ColorTools.GetRGBType(precision);

                if (SupportedDataTypeChanged != null)
                {
                    SupportedDataTypeChanged(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler SupportedDataTypeChanged;

        public Type SupportedDataType
        {
            get;
            private set;
        }
    }

    
}
