using System.Collections.Generic;


namespace SoltaNor.Remoting
{
    /// <summary>
    /// Abbild des <see cref="SoltaNor.Core.INode"/> Interfaces, welche über
    /// Schnittstellengrenzen übergeben werden kann.
    /// Die Definitionen der Elemente wird hierbei der des referenzierten
    /// <see cref="SoltaNor.Core.INode"/> Interface entnommen.
    /// </summary>
    public interface IRemoteNode
    {
        int Id { get; }
        string Name { get; }
        string Description { get; }

        bool IsDisposed { get; }

        /// <summary>
        /// NodeService returns this dictionary as is.
        /// </summary>
        IDictionary<string, string> Commands { get; }
        void OnCommand(string command);
        void OnDefaultCommand();

        bool IsActive { get; }
        void Activate();

        /// <summary>
        /// Read again on every access of NodeService.InPorts or OutPorts, and each element is
        /// wrapped anew.
        /// </summary>
        IRemoteInPort[] InPorts { get; }
        IRemoteOutPort[] OutPorts { get; }

        string TypeCaption { get; }
        string TypeDescription { get; }
        string TypeGroup { get; }

        /// <summary>
        /// Back reference to the graph that owns this node.
        /// </summary>
        IRemoteGraph Graph { get; }
    }
}
