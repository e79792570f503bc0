using System;

namespace SoltaNor.Model
{
    /// <summary>
    /// Ein Objekt mit ID, Namen und Beschreibung.
    /// </summary>
    public interface IIdentifiable
    {
        /// <summary>
        /// Der ermittelte und gesetzte Bezeichner.
        /// </summary>
        int Id { get; set; }

        /// <summary>
        /// Tritt auf, wenn sich der Bezeichner geändert hat.
        /// </summary>
        event EventHandler IdChanged;

        /// <summary>
        /// Der ermittelte und gesetzte Name.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Tritt auf, wenn sich der Name geändert hat.
        /// </summary>
        event EventHandler NameChanged;

        /// <summary>
        /// Die ermittelte und gesetzte Beschreibung.
        /// </summary>
        string Description { get; set; }

        /// <summary>
        /// Tritt auf, wenn sich die Beschreibung geändert hat.
        /// </summary>
        event EventHandler DescriptionChanged;
    }
}
