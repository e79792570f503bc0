/*
 * Contract for one property value on a cockpit extension. The value is storable, can be fed
 * through an in-port created for a node, and raises events when its value or connection changes.
 */
using System;

using SoltaNor.Core;
using SoltaNor.Persistence;

namespace SoltaNor.Ext.Cockpit.Model {
    public interface ICockpitPropertyInstance : IStorable {
        InPort PropertyInPort { get; }
        bool IsInPortConnected { get; }
        void CreateInPort(CockpitNode node);
        void DisposeInPort();
        ICockpitPropertyContext PropertyContext { get; }
        object ValueAsObject { get; }

        event EventHandler IsInPortConnectedChanged;
        event EventHandler ValueChanged;
        void UpdateFromInPort();
    }
}
