/*
 * Exposes the message bus TraceLocation switch as one editable grid property that writes straight
 * to the bus.
 */
using SoltaNor.Core;

namespace SoltaNor.WinApp.PropertyWrapper
{
    class MsgBusWrapper : AbstractWrapper
    {
        private readonly MessageBus msgbus; 
        public MsgBusWrapper(MessageBus msgbus)
        {
            this.msgbus = msgbus; 
        }

        [DNCategory(DNCategoryTyp.Configuration)]
        public bool TraceLocation
        {
            get { return msgbus.TraceLocation; }
            set { msgbus.TraceLocation = value; }
        }

    }
}
