using System;
using System.Collections.Generic;
using SoltaNor.Persistence;

namespace SoltaNor.Model
{
    /// <summary>
    /// Ein Eintrag innerhalb einer Verwaltungshierarchie. Er enthält Kind-Einträge.
    /// </summary>
    /// <typeparam name="TSelf">Der Typ des Eintrags selbst.</typeparam>
    /// <typeparam name="TChild">Der Typ der Kind-Einträge.</typeparam>
    public interface IParent<TSelf, TChild> : IBaseObject
        where TSelf : class, IParent<TSelf, TChild>
        where TChild : class
    {
        /// <summary>
        /// Der List der Kind-Einträge, der auch das Hinzufügen und Entfernen erlaubt.
        /// </summary>
        ICollection<TChild> Children { get; }

        /// <summary>
        /// Tritt auf, wenn ein Kind-Eintrag hinzugefügt wurde.
        /// </summary>
        event EventHandler<ChildEventArgs<TSelf, TChild>> ChildAdded;

        /// <summary>
        /// Tritt auf, wenn ein Kind-Eintrag entfernt wurde.
        /// </summary>
        event EventHandler<ChildEventArgs<TSelf, TChild>> ChildRemoved;

        /// <summary>
        /// Looks up by Id, where the indexer looks up by Name.
        /// </summary>
        bool ContainsChildWithId(int id);

        /// <summary>
        /// Liefert den Kind-Eintrag mit dem angegebenen Namen.
        /// </summary>
        /// <param name="name">Der Name des Kind-Eintrages.</param>
        /// <returns>Der Kind-Eintrag mit dem angegebenen Namen.</returns>
        TChild this[string name] { get; }

        /// <summary>
        /// Prüft, ob ein Kind-Eintrag mit einem gegebenen Namen in der Kind-Eintrags-Liste enthalten ist.
        /// </summary>
        /// <param name="name">Der Name, auf den geprüft werden soll.</param>
        /// <returns>True, wenn ein Kind-Eintrag im Ziel-Eintrag mit dem angegebenen Namen existiert, ansonsten false.</returns>
        bool ContainsChildWithName(string name);

        /// <summary>
        /// Konvertiert die Kind-Eintrags-Liste in ein Array.
        /// </summary>
        /// <returns>Kind-Einträge in einem Array.</returns>
        TChild[] ToArray();

        /// <summary>
        /// Aufzählung der Kind-Einträge, gefiltert nach Typ.
        /// </summary>
        /// <typeparam name="T">Der Typ, nach dem gefiltert werden soll.</typeparam>
        /// <returns>Aufzählung der Kind-Einträge, gefiltert nach Typ.</returns>
        IEnumerable<T> GetChildrenByType<T>() where T : TChild;

        /// <summary>
        /// The non-generic counterpart of GetChildrenByType, for types known only at run time.
        /// </summary>
        int CountChildrenByType(Type filterType);
    }
}
