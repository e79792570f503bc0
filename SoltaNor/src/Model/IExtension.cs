using SoltaNor.Persistence;

namespace SoltaNor.Model
{
    /// <summary>
    /// Eine Erweiterung für einen Eintrag, die zur Laufzeit oder Editierzeit
    /// an- bzw. abgehängt wird. Die Funktionalität der Erweiterung ist beliebig,
    /// solange die Erweiterung nicht gegen die Implementierung des Eintrages versößt.
    /// Die Erweiterung wird bestimmter Zeitpunkten der Verarbeitung des Eintrages aufgerufen
    /// und erhik Zugriff auf den Eintrag.
    /// </summary>
    /// <typeparam name="T">Der Typ, den die Erweiterung erweitern soll.</typeparam>
    public interface IExtension<T> : IStorable
    {
        /// <summary>
        /// The key used by IExtensible lookups such as GetExtension and IsExtensionLoaded.
        /// </summary>
        string Id { get; }
        
        /// <summary>
        /// Called once the extension has been attached to g.
        /// </summary>
        void AfterAttaching(T g);

        void AfterDetaching(T o);

        /// <summary>
        /// Called after OnRestore has loaded the extension's stored state.
        /// </summary>
        void AfterRestoring();

        /// <summary>
        /// When false, the extension has no state to store or restore.
        /// </summary>
        bool IsUsingStorage { get; }
    }
}
