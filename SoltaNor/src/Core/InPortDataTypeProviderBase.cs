/*
 * Keeps a duplicate-free list of registered in-ports and calls overridable hooks only when a port
 * is actually added or removed. Subclasses supply SupportedDataTypes and call
 * OnSupportedDataTypesChanged to raise the event.
 */
using System;
using System.Collections.Generic;

namespace SoltaNor.Core
{
    /// <summary>
    /// Helper class for InPortDataTypeProviders that need InPort registration.
    /// </summary>
    public abstract class InPortDataTypeProviderBase : IInPortDataTypeProvider 
    {
        private readonly List<InPort> registeredPorts = new List<InPort>();

        #region IInPortDataTypeProvider Implementation

        public abstract Type[] SupportedDataTypes { get; }
        public event EventHandler SupportedDataTypesChanged;
        /// <summary>
        /// Registering the same port again is ignored, so OnInPortRegistered runs once per port
        /// until that port is unregistered.
        /// </summary>
        public void RegisterInPort(InPort iP)
        {
            if (!registeredPorts.Contains(iP))
            {
                registeredPorts.Add(iP);
                OnInPortRegistered(iP);
            }            
        }

        protected virtual void OnInPortRegistered(InPort iP)
        {
        }

        /// <summary>
        /// Unregistering a port that was never registered does nothing and skips the hook.
        /// </summary>
        public void UnregisterInPort(InPort iP)
        {
            if (registeredPorts.Contains(iP))
            {
                registeredPorts.Remove(iP);
                OnInPortUnregistered(iP);
            }
        }

        protected virtual void OnInPortUnregistered(InPort iP)
        {            
        }

        protected void OnSupportedDataTypesChanged()
        {
            if (SupportedDataTypesChanged != null) SupportedDataTypesChanged(this, EventArgs.Empty);
        }
        #endregion
    }
}
