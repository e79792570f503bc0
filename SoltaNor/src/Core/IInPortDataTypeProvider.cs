/*
 * Tracks registered input ports and signals when its supported data types change.
 */
using System;

namespace SoltaNor.Core
{
    public interface IInPortDataTypeProvider
    {
        void RegisterInPort(InPort iP);

        void UnregisterInPort(InPort iP);

        event EventHandler SupportedDataTypesChanged;

        Type[] SupportedDataTypes { get; }
    }
}
