using System;
using System.Collections.Generic;
using SoltaNor.Model;
using SoltaNor.Persistence;

namespace SoltaNor.Core
{
    /// <summary>
    /// Ein eigenständig arbeitendes Netzwerk aus Knoten mit eigener Gültigkeit und Lebensdauer.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Jeder Graph kann von der Laufzeit mit Hilfe des <see cref="IGraphStorage"/>
    /// (siehe <see cref="Graph"/>.GraphStorage) aus einem permanenten Speicher
    /// geladen oder mit der Store-Methode des <see cref="IGraphStorage"/>
    /// (siehe <see cref="Graph"/>.GraphStorage) in eine permanenten Speicher 
    /// geschrieben werden.
    /// </para>
    /// 
    /// <para>
    /// Siehe auch:
    /// - <see cref="IGraphStorage"/>: Ein Dienst zur Persistierung von Netzwerken.
    /// </para>
    /// </remarks>
    public interface IGraph : IChild<IRuntime, IGraph>, IParent<IGraph, INode>, IExtensible<IGraph>
    {
        /// <summary>
        /// Ermittelt die vollqualifizierte Adresse des Netzwerkes.
        /// </summary>
        /// <returns>Eine in abstrakter Form dargestellte Adresse.</returns>
        /// <example>
        /// root://subGraphs/3/nodes/21
        /// </example>
        string GetAddress();

        /// <summary>
        /// Adds the node under a given id, keeping the ids that a restored graph had when it was
        /// stored.
        /// </summary>
        void AddNodeWithId(INode node, int id);

        /// <summary>
        /// Starts the nodes that are waiting to be activated, for example those held back while
        /// BlockActivations was set.
        /// </summary>
        void ActivateNodes();

        /// <summary>
        /// This property is used by the GraphStorage service to create a new
        /// instance of the graph and restoring its structure.
        /// While blocking activations is active no nodes are activated.
        /// When the flag is released all nodes that are marked as pending will
        /// be activated.
        /// </summary>
        bool BlockActivations { get; set; }

        /// <summary>
        /// Tritt auf, sobald der Graph gestartet und mit der Verarbeitung von Knoten begonnen wird.
        /// </summary>
        event EventHandler StartLife;

        /// <summary>
        /// Tritt auf, sobald der Graph beendet wird und keine weiteren Knoten mehr verarbeitet werden.
        /// </summary>
        event EventHandler Death;

        /// <summary>
        /// Raises ConnectionAffected for a connection between an input port and an output port that
        /// was created or destroyed.
        /// </summary>
        void OnConnectionAffected(InPort iP, OutPort oP, ConnectionEventTyp typ);

        event EventHandler<ConnectionEventArgs> ConnectionAffected;
                
        /// <summary>
        /// The ports of inner nodes that are exposed on the edge of this graph, as set through
        /// IPort.IsSuperPort.
        /// </summary>
        IEnumerable<InPort> SuperInPorts { get; }

        IEnumerable<OutPort> SuperOutPorts { get; }

        IEnumerable<IGraph> SubGraphs { get; }

        event EventHandler<SubGraphEventArgs> SubGraphAdded;

        event EventHandler<SubGraphEventArgs> SubGraphRemoved;

        event EventHandler<GraphFlagChangedEventArgs> FlagChanged;

        /// <summary>
        /// Current state per flag name, kept up to date through NotifyGraphFlagChanged.
        /// </summary>
        IDictionary<string, TokenState> GraphStateFlags { get; }
 
        void NotifyGraphFlagChanged(IFlag flag);

        /// <summary>
        /// The runtime that is responsible for this graph.
        /// </summary>
        IRuntime Runtime { get; }

        /// <summary>
        /// The storage that is used to restore this graph or to store it.
        /// </summary>
        IGraphStorage GraphStorage { get; set; }
    }

    public delegate void FireHandler(OutPort oP, Token token);
    public delegate void ConnectionChangedHandler(Port port, int count);

    public enum Affection { Added, Removed }
    public enum ConnectionEventTyp { Created, Destroyed }

    /// <summary>
    /// Chooses whether incoming tokens are grouped by index, and optionally sorted, before
    /// processing.
    /// </summary>
    public enum SynchronizationMode
    {
        No, IndexGroup, IndexGroupAndSort
    }

    public delegate void SimpleMethod();
}
