namespace SoltaNor.Remoting
{
    /// <summary>
    /// Abbild des <see cref="SoltaNor.Core.ICockpit"/> Interfaces, welche über
    /// Schnittstellengrenzen übergeben werden kann.
    /// Die Definitionen der Elemente wird hierbei der des referenzierten
    /// <see cref="SoltaNor.Core.ICockpit"/> Interface entnommen.
    /// </summary>
    public interface IRemoteCockpit
    {
        /// <summary>
        /// Typed as IRemoteGraph rather than a core type, so the graph can cross interface
        /// boundaries.
        /// </summary>
        IRemoteGraph Graph { get; }
    }
}
