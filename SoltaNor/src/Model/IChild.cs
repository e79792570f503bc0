using System;
using SoltaNor.Persistence;

namespace SoltaNor.Model
{
    /// <summary>
    /// Ein Eintrag innerhalb einer Verwaltungshierarchie. Er kann einen Eltern-Eintrag enthalten und zeigt dabei alle Ereignisse an, die im Zusammenhang mit der Änderung des Elter-Eintrags stehen.
    /// </summary>
    /// <typeparam name="TParent">Der Typ des Eltern-Eintrags.</typeparam>
    /// <typeparam name="TSelf">Der Typ des Eintrags selbst.</typeparam>
    public interface IChild<TParent, TSelf> : IBaseObject
        where TParent : class
        where TSelf : class, IChild<TParent, TSelf>
    {
        /// <summary>
        /// Der Eltern-Eintrag dieses Eintrags.
        /// </summary>
        TParent Parent { get; set; }

        /// <summary>
        /// Tritt auf, wenn der Eltern-Eintrag geändert wurde.
        /// </summary>
        event EventHandler ParentChanged;

        /// <summary>
        /// Erzeugt einen vollständig einzigartigen Namen im Zusammenhang mit den anderen Einträgen im Eltern-Eintrag.
        /// </summary>
        /// <param name="forceDefaultName">
        /// true, wenn der Name immer passend zum Standardnamen der Eintrag erzeugt werden sollte;
        /// false, wenn der bestehende Name einfach nur ans Ende der Duplikath-Rangfolge versetzt werden soll.
        /// </param>
        void MakeNameUnique(bool forceDefaultName);
    }
}
