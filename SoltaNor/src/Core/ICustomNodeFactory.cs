using System.Collections.Generic;

namespace SoltaNor.Core
{
    /// <summary>
    /// Ermöglicht es Knoten über Benutzersteuerelemente, Vorlage und unter Angabe zusätzlicher Parameter zu erzeugen.
    /// </summary>
    public interface ICustomNodeFactory
    {
        /// <summary>
        /// Gibt den Namen einer Knoten-Spezialisierung oder Vorlage an, die für die Knoten-Fabrik verfügbar sind.
        /// </summary>
        /// <returns>Eine Aufzählung von Bezeichnern.</returns>
        IEnumerable<CustomNodeFactoryVariation> GetVariations();

        /// <summary>
        /// Erzeugt einen Knoten aus der gewünschten Spezialisierung oder Vorlage.
        /// </summary>
        /// <param name="variation">Die Knoten-Spezialisierung oder Vorlage.</param>
        /// <returns>Der erzeugt Knoten.</returns>
        INode CreateNode(CustomNodeFactoryVariation variation);
    }
}
