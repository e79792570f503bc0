/*
 * Makes an output port's data type follow whatever its first connected peer supports. Assigning
 * OutPort moves the ConnectionChange subscription from the old port to the new one and recomputes
 * at once, so SupportedDataType is current without waiting for a connection event. Every
 * recomputation raises SupportedDataTypeChanged, even when the type is unchanged.
 */
using System;
using SoltaNor.Core;

namespace SoltaNor.Lib.NChannel
{
    class MirrorDataTypeProvider : IOutPortDataTypeProvider
    {
        private OutPort oP;

        public OutPort OutPort
        {
            get { return oP; }
            set
            {
                if (oP == value) return;
                if (oP != null)
                {
                    oP.ConnectionChange -= OutPortConnectionChangeHandler;
                }
                oP = value;
                if (oP != null)
                {
                    oP.ConnectionChange += OutPortConnectionChangeHandler;
                    OutPortConnectionChangeHandler(oP, oP.ConnectionCount);
                }
            }
        }

        private void OutPortConnectionChangeHandler(Port port, int count)
        {
            // With no connections the type becomes null; with several, only ConnectedPorts[0]
            // counts.
            Type t = (count == 0) ? null : oP.ConnectedPorts[0].SupportedDataType;
            SupportedDataType = t;
            OnSupportedDataTypeChanged(EventArgs.Empty);
        }

        public Type SupportedDataType
        {
            get;
            private set;
        }

        public event EventHandler SupportedDataTypeChanged;
        public void OnSupportedDataTypeChanged(EventArgs e)
        {
            if (SupportedDataTypeChanged != null) SupportedDataTypeChanged(this, e);
        }
    }
}
