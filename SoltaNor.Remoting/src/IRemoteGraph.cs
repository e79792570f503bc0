using System.Collections.Generic;

namespace SoltaNor.Remoting
{
    /// <summary>
    /// Abbild des <see cref="SoltaNor.Core.IGraph"/> Interfaces, welche über
    /// Schnittstellengrenzen übergeben werden kann.
    /// Die Definitionen der Elemente wird hierbei der des referenzierten
    /// <see cref="SoltaNor.Core.IGraph"/> Interface entnommen.
    /// </summary>
    public interface IRemoteGraph
    {
        int Id { get; }
        string Name { get; }
        string Description { get; }

        bool IsDisposed { get; }

        /// <summary>
        /// Maps each flag name to its token state. GraphService hands this dictionary out exactly
        /// as returned here.
        /// </summary>
        IDictionary<string, RemoteTokenState> GraphStateFlags { get; }

        IRemoteNode[] Nodes { get; }
        IRemoteRuntime Runtime { get; }

        IRemoteCockpit Cockpit { get; }

        /// <summary>
        /// Reached remotely through GraphService.ActivateNodes.
        /// </summary>
        void ActivateNodes();
    }
}
