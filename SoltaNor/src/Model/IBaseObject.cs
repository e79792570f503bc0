using System;
using SoltaNor.Persistence;

namespace SoltaNor.Model
{
    /// <summary>
    /// Ein Objekthülle, die Grundfunktionen enthält, um eine Zustandsverfolgung, Identifizierung, Benennung, Beschreibung und Persistierung von Eigenschaften zu ermöglichen.
    /// </summary>
    public interface IBaseObject : IIdentifiable, IStorable
    {
        /// <summary>
        /// Ermittelt und setzt, ob seit dem letzten Speichern oder Laden Änderungen aufgetreten sind.
        /// </summary>
        bool Dirty { get; set; }

        /// <summary>
        /// Tritt auf, wenn sich das Dirty-Flag geändert hat.
        /// </summary>
        event EventHandler DirtyChanged;
    }
}
