/*
 * Type providers for input ports whose accepted data type follows a chosen bit depth. There is one
 * for ARGB images, one for RGB images and one for matrices. Each holds a precision that starts at
 * Low8Bit and asks ColorTools for the matching type. Setting a new precision rebuilds the
 * one-element type array and raises SupportedDataTypesChanged. Setting the same value does
 * nothing. Registering and unregistering ports does not change any state.
 */
using System;
using SoltaNor.Core;
using SoltaNor.Types.Imaging;

namespace SoltaNor.Lib.Imaging
{
    class PrecisionARGBInPortDataTypeProvider : IInPortDataTypeProvider, IVariablePrecisionUnit
    {
        private BitDepth precision;

        /// <summary>
        /// Empty, because the provider keeps no list of ports; listeners learn of changes only
        /// through the event.
        /// </summary>
        public void RegisterInPort(InPort iP)
        {
        }

        public void UnregisterInPort(InPort iP)
        {
        }

        public PrecisionARGBInPortDataTypeProvider()
        {
            precision = BitDepth.Low8Bit;

            // Fills the type list in the constructor, so it is never null before Precision is
            // first set.
            SupportedDataTypes = new Type[] { ColorTools.GetARGBType(precision) };
        }

        public BitDepth Precision
        {
            get { return precision; }
            set
            {
                // An unchanged precision returns early, so listeners get no event and the array is
                // not replaced.
                if (value == precision)
                {
                    return;
                }

                precision = value;

                // A new array is assigned instead of changing the old one, so readers that kept
                // the old array still see the old type.
                SupportedDataTypes = new Type[] { ColorTools.GetARGBType(precision) };

                // Raised only after the list is updated, so handlers that read SupportedDataTypes
                // see the new type.
                if (SupportedDataTypesChanged != null)
                {
                    SupportedDataTypesChanged(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler SupportedDataTypesChanged;


        public Type[] SupportedDataTypes
        {
            get;
            private set;
        }
    }

    class PrecisionRGBInPortDataTypeProvider : IInPortDataTypeProvider, IVariablePrecisionUnit
    {
        private BitDepth precision;

        public void RegisterInPort(InPort iP)
        {
        }

        public void UnregisterInPort(InPort iP)
        {
        }

        public PrecisionRGBInPortDataTypeProvider()
        {
            precision = BitDepth.Low8Bit;

            // Same pattern as the ARGB provider, but with the RGB type for the bit depth.
            SupportedDataTypes = new Type[] { ColorTools.GetRGBType(precision) };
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

                SupportedDataTypes = new Type[] { ColorTools.GetRGBType(precision) };

                if (SupportedDataTypesChanged != null)
                {
                    SupportedDataTypesChanged(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler SupportedDataTypesChanged;


        public Type[] SupportedDataTypes
        {
            get;
            private set;
        }
    }

    class PrecisionMatrixInPortDataTypeProvider : IInPortDataTypeProvider, IVariablePrecisionUnit
    {
        private BitDepth precision;

        public void RegisterInPort(InPort iP)
        {
        }

        public void UnregisterInPort(InPort iP)
        {
        }

        public PrecisionMatrixInPortDataTypeProvider()
        {
            precision = BitDepth.Low8Bit;

            // Accepts the matrix type for the current bit depth instead of a colour image type.
            SupportedDataTypes = new Type[] { ColorTools.GetMatrixType(precision) };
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

                SupportedDataTypes = new Type[] { ColorTools.GetMatrixType(precision) };

                if (SupportedDataTypesChanged != null)
                {
                    SupportedDataTypesChanged(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler SupportedDataTypesChanged;


        public Type[] SupportedDataTypes
        {
            get;
            private set;
        }
    }
}
