/*
 * Defines the delegate shapes that load and save one typed property instance through the
 * persistence reader and writer interfaces. It also defines an untyped view of a property's name,
 * sort index and default value, usable without knowing its type.
 */
using System;

using Math = System.Math;
using Stopwatch = System.Diagnostics.Stopwatch;

using SoltaNor.Core;
using SoltaNor.Persistence;

namespace SoltaNor.Ext.Cockpit.Model {
    public delegate void CockpitPropertyReader<T>(CockpitPropertyInstance<T> instance, IPropertyReader pr);

    public delegate void CockpitPropertyWriter<T>(CockpitPropertyInstance<T> instance, SoltaNor.Persistence.IPropertyWriter pw);
  
    public interface ICockpitPropertyContext {
        string Name { get; }
        int SortIndex { get; }
        object DefaultValueAsObject { get; }
    }
}
