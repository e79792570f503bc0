using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using SoltaNor.Persistence;

namespace SoltaNor.Model
{
    /// <summary>
    /// Ein Eintrag, der um benutzerdefinierte Funktionen erweitert werden kann.
    /// </summary>
    /// <typeparam name="T">Der Typ des Eintrags selbst.</typeparam>
    public interface IExtensible<T> : IDisposable
    {
        /// <summary>
        /// Fügt eine Erweiterung an den Eintrag an.
        /// </summary>
        /// <param name="extension">Die an den Eintrag anzufügende Erweiterung.</param>
        void AttachExtension(IExtension<T> extension);

        /// <summary>
        /// Löst eine Erweiterung vom Eintrag.
        /// </summary>
        /// <param name="extension">Die von den Eintrag abzulösende Erweiterung.</param>
        void DetachExtension(IExtension<T> extension);

        /// <summary>
        /// Prüft, ob eine Erweiterung mit dem angegebenen Bezeichner unterstützt wird.
        /// </summary>
        /// <param name="extId">Der Bezeichner der Erweiterung.</param>
        /// <returns>true, falls eine Erweiterung mit dem angegebenen Bezeichner unterstützt wird; ansonsten false.</returns>
        bool IsExtensionSupported(string extId);

        /// <summary>
        /// Prüft, ob eine Erweiterung mit dem angegebenen Bezeichner bereits angehängt ist.
        /// </summary>
        /// <param name="extId">Der Bezeichner der Erweiterung.</param>
        /// <returns>true, falls eine Erweiterung mit dem angegebenen Bezeichner bereits angehängt ist; ansonsten false.</returns>
        bool IsExtensionLoaded(string extId);

        /// <summary>
        /// Liefert die Erweiterung mit dem angegebenen Bezeichner.
        /// Sollte die Erweiterung noch nicht angehängt sein, gibt die Methode
        /// eine neue Instanz der Erweiterung zurück.
        /// </summary>
        /// <param name="extId">Der Bezeichner der Erweiterung.</param>
        /// <returns>Die Erweiterung mit dem angegebenen Bezeichner.</returns>
        IExtension<T> GetExtension(string extId);

        /// <summary>
        /// Liefert die bereits angehängte Erweiterung mit dem angegebenen Bezeichner.
        /// </summary>
        /// <param name="extId">Der Bezeichner der Erweiterung.</param>
        /// <returns>Die Erweiterung mit dem angegebenen Bezeichner.</returns>
        IExtension<T> GetLoadedExtension(string extId);

        /// <summary>
        /// All extensions of the given type, as opposed to lookups by id.
        /// </summary>
        IEnumerable<IExtension<T>> GetExtensions(Type extType);

        /// <summary>
        /// Only the extensions that are attached, never new instances as GetExtension may return.
        /// </summary>
        IEnumerable<IExtension<T>> GetAllAttachedExtensions();

        bool IsDisposed { get; }

        /// <summary>
        /// Raised before the entry is disposed, so extensions can detach themselves first.
        /// </summary>
        event EventHandler Disposing;
    }
}
