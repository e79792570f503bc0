namespace SoltaNor.Remoting
{
    /// <summary>
    /// Abbild des <see cref="SoltaNor.Core.IRuntime"/> Interfaces, welche über
    /// Schnittstellengrenzen übergeben werden kann.
    /// Die Definitionen der Elemente wird hierbei der des referenzierten
    /// <see cref="SoltaNor.Core.IRuntime"/> Interface entnommen.
    /// </summary>
    public interface IRemoteRuntime
    {
        int Id { get; }
        string Name { get; }

        IRemoteNodeLibrary[] NodeLibraries { get; }
        IRemoteGraph[] Graphs { get; }

        /// <summary>
        /// Reported on its own and not derived from the length of Graphs.
        /// </summary>
        int CountGraphs { get; }

        bool IsDisposed { get; }
    }
}
