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
    public partial interface IParent<TSelf, TChild> : IBaseObject
        where TSelf : class, IParent<TSelf, TChild>
        where TChild : class, IChild<TSelf, TChild>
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
    }
}
