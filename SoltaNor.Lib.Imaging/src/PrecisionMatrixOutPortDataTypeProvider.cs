/*
 * Keeps the output port's data type matched to a bit-depth precision by recomputing a matrix type
 * from ColorTools on each precision change and notifying SupportedDataTypeChanged subscribers. It
 * starts at Low8Bit.
 */
using System;
using SoltaNor.Core;

namespace SoltaNor.Lib.Imaging
{
    /// <summary>
    /// 여러 개의 정해진 Precision에 따른 OutPort Type을 가질 수 있는 Provider
    /// </summary>
    class PrecisionMatrixOutPortDataTypeProvider : IOutPortDataTypeProvider, IVariablePrecisionUnit
    {
        private SoltaNor.Types.Imaging.BitDepth precision;
        public PrecisionMatrixOutPortDataTypeProvider()
        {
            precision = SoltaNor.Types.Imaging.BitDepth.Low8Bit;

            SupportedDataType = SoltaNor.Types.Imaging.ColorTools.GetMatrixType(precision);
        }

        public SoltaNor.Types.Imaging.BitDepth Precision
        {
            get { return precision; }
            set
            {
                // Assigning the current precision returns here, so no type lookup happens and no
                // event is raised.
                if (value == precision)
                    return;

                precision = value;

                SupportedDataType = SoltaNor.Types.Imaging.ColorTools.GetMatrixType(precision);

                // Raised after SupportedDataType is updated, so handlers already read the new
                // type.
                if(eh != null)
                eh(this, new EventArgs());
            }
        }


        /// <summary>
        /// Backing delegate for the custom event accessors; null while no handler is attached.
        /// </summary>
        EventHandler eh;
        public event EventHandler SupportedDataTypeChanged
        {
            add
            {
                eh += value;
            }
            remove
            {
                eh -= value;
            }
        }

        public Type SupportedDataType
        {
            get;
            // Only the constructor and the Precision setter assign this.
            private set;
        }
    }
}
