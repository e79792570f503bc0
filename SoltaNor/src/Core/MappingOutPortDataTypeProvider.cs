/*
 * Derives an out-port data type from an in-port's supported type through a lookup table and
 * reports when it changes. The constructor subscribes to the in-port's connection and type-change
 * events, then runs the handler once so the value is current from the start. The handler looks up
 * the in-port's present type; a null or unmapped type gives null. The setter raises
 * SupportedDataTypeChanged only when the resulting reference differs.
 */
using System;
using System.Collections.Generic;
namespace SoltaNor.Core
{
    public class MappingOutPortDataTypeProvider : IOutPortDataTypeProvider
    {
        readonly InPort ip;
        readonly IDictionary<Type, Type> mapping;
        private EventHandler supportedDataTypeChanged;
        public MappingOutPortDataTypeProvider(InPort ip, IDictionary<Type, Type> mapping)
        {
            if (ip == null) throw new ArgumentNullException("ip");
            if (mapping == null) throw new ArgumentNullException("mapping");
            this.ip = ip;
            this.mapping = mapping;

            ip.ConnectionChange += IpConnectionChangeHandler;
            // Both subscriptions ignore the event arguments, because the handler always re-reads
            // ip.SupportedDataType.
            ip.SupportedDataTypeChanged += (s, e) => IpConnectionChangeHandler(ip, ip.ConnectionCount);
            IpConnectionChangeHandler(ip, ip.ConnectionCount); // initial update
        }

        void IpConnectionChangeHandler(Port port, int count)
        {
            Type t = ip.SupportedDataType;
            SupportedDataType = t != null && mapping.ContainsKey(t) ? mapping[t] : null;
        }

        public event EventHandler SupportedDataTypeChanged
        {
            // Retries until CompareExchange swaps in the combined delegate, so concurrent
            // subscribers do not overwrite each other's handlers.
            add
            {
                EventHandler wasI, isI;

                do
                {
                    wasI = supportedDataTypeChanged;
                    var want = (EventHandler) Delegate.Combine(wasI, value);
                    isI = System.Threading.Interlocked.CompareExchange(ref this.supportedDataTypeChanged, want, wasI);
                } while (isI != wasI);
            }
            remove
            {
                EventHandler wasI, isI;
                do
                {
                    wasI = this.supportedDataTypeChanged;
                    var want = (EventHandler) Delegate.Remove(wasI, value);
                    isI = System.Threading.Interlocked.CompareExchange(ref this.supportedDataTypeChanged, want, wasI);
                } while (isI != wasI);
            }
        }

        private Type supportedDataType;
        public Type SupportedDataType
        {
            get { return supportedDataType; }
            private set
            {
                // If two source types map to the same target type, a change between them raises no
                // event.
                if (ReferenceEquals(supportedDataType, value)) return;
                supportedDataType = value;
                if (supportedDataTypeChanged != null) supportedDataTypeChanged(this, EventArgs.Empty);
            }
        }
    }
}
