using System;
using SoltaNor.Model;
using SoltaNor.Persistence;

namespace SoltaNor.Core
{
    /// <summary>
    /// Stellt einen Ausgang oder Eingang eines Knotens dar.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Siehe auch:
    /// - <see cref="INode"/>: Eine Verarbeitungseinheit.
    /// - <see cref="IEdge"/>: Eine Verbindung zwischen einem Aus- und Eingang.
    /// - <see cref="IGraph"/>: Ein Netzwerke, die Knoten mit Hilfe von Verbindungen verknüpft.
    /// </para>
    /// </remarks>
    public interface IPort : IChild<INode, IPort>, IExtensible<IPort>
    {
        /// <summary>
        /// Raised with the port and its new connection count.
        /// </summary>
        event ConnectionChangedHandler ConnectionChange;

        /// <summary>
        /// Der Knoten, an dessen Schnittstelle der Port gehört.
        /// </summary>
        INode Node { get; }

        /// <summary>
        /// Die Anzahl der bestehenden Verbindungen.
        /// </summary>
        int ConnectionCount { get; }

        /// <summary>
        /// Hiermit erzeugt man das Token, das verwendet wird, wenn man ein Token von einem HOT-Port liest.
        /// </summary>
        Token ReadCopy { get; }

        /// <summary>
        /// Liefert und setzt das IsSuperPort Flag eines Ports. Das bedeutet,
        /// ob der Port symmetrisch auf einem Netzwerk an den Rand gelegt wird.
        /// </summary>
        bool IsSuperPort { get; set; }

        /// <summary>
        /// Liefert und setzt den Netzwerkexportnamen eines Ports.
        /// </summary>
        string SuperName { get; set; }

        /// <summary>
        /// Liefert und setzt den Index des Ports innerhalb der Rand-Ports
        /// (nur als Ausgangsport gültig).
        /// </summary>
        int SuperSortIndex { get; set; }

        /// <summary>
        /// Prüft, ob der Port mit einem anderen Port verbunden werden könnte.
        /// </summary>
        /// <param name="port">Der Port, mit dem eine Verbindung erzeugt werden sollte.</param>
        /// <param name="possibleTypeSelection">Ein Typ, den man zum Verbinden der Ports auswählen müsste.</param>
        /// <returns>True wenn die Ports verbindbar sind, ansonsten false.</returns>
        bool IsConnectableTo(IPort port, out Type possibleTypeSelection);

        /// <summary>
        /// Fordert den Port auf, eine Verbindung mit einem anderen Port herzustellen.
        /// </summary>
        /// <param name="port">Der Port, mit dem die Verbindung hergestellt werden soll.</param>
        /// <returns>True wenn die Verbindung hergestellt wurde, ansonsten false.</returns>
        bool TryConnect(IPort port);

        /// <summary>
        /// Liefert die absolute Adresse des Ports innerhalb der Laufzeit.
        /// </summary>
        /// <returns>Die absolute Adresse des Ports.</returns>
        string GetAddress();
    }

    public delegate void MessageHandler(Message msg);

    public delegate void OutPortHandler<T>(Token newToken);

    public delegate void TokenUpdateHandler(Port port, Token token);

    /// <summary>
    /// Checks whether the given port is compatible. When true, typeSelection holds the type that
    /// would need to be chosen for the connection.
    /// </summary>
    public delegate bool CompatibilityChecker<TPort>(TPort p, out Type typeSelection) where TPort : Port;
}
