namespace SoltaNor.Remoting
{
    /// <summary>
    /// Abbild des <see cref="SoltaNor.Core.IPort"/> Interfaces, welche über
    /// Schnittstellengrenzen übergeben werden kann.
    /// Die Definitionen der Elemente wird hierbei der des referenzierten
    /// <see cref="SoltaNor.Core.IPort"/> Interface entnommen.
    /// </summary>
    public interface IRemotePort
    {
        /// <summary>
        /// Base for in-ports and out-ports. The subclasses of PortService cast the stored reference
        /// back to their subtype, which always succeeds because their constructors accept only that
        /// subtype.
        /// </summary>
        int Id { get; }
        string Name { get; }
        string Description { get; }

        /// <summary>
        /// PortService forwards this on every call, so remote callers see the current state.
        /// </summary>
        bool IsDisposed { get; }

        /// <summary>
        /// Ruft ein boolean-Wert ab, welcher angibt, ob der Port ein SuperPort ist, oder nicht.
        /// </summary>
        bool IsSuperPort { get; }

        /// <summary>
        /// Ruft den Namen des Superport ab, falls ein Superport existiert.
        /// Andernfalls ist "null" der Rückgabewert.
        /// </summary>
        string SuperName { get; }

        /// <summary>
        /// Erstellt eine Kopie des nächsten Tokens am Port als <see cref="RemoteToken"/>.
        /// </summary>
        RemoteToken ReadCopy { get; }

        /// <summary>
        /// Ruft die Anzahl an Verbindungen am Port ab.
        /// </summary>
        int ConnectionCount { get; }
    }
}
