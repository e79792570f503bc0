using System;
using SoltaNor.Model;

namespace SoltaNor.Core
{
    /// <summary>
    /// Eine Ausführungsumgebung für Netzwerke.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Siehe auch:
    /// - <see cref="IGraph"/>: Ein Netzwerke, die Knoten mit Hilfe von Verbindungen verknüpft.
    /// </para>
    /// </remarks>
    public interface IRuntime : IParent<IRuntime, IGraph>, IExtensible<IRuntime>
    {
        /// <summary>
        /// Tritt auf, sobald ein Netzwerk in die Laufzeitumgebung eingefügt wird.
        /// </summary>
        event EventHandler<GraphEventArgs> GraphAffected;

        /// <summary>
        /// Liefert den Nachrichtenbus.
        /// </summary>
        MessageBus MsgBus { get; }

        /// <summary>
        /// Liefert den Dienst zum Anlegen von Knoten.
        /// </summary>
        NodeFactory NodeFactory { get; }

        /// <summary>
        /// The service that runs node activations as tasks on threads.
        /// </summary>
        IThreadManager ThreadManager { get; }

        /// <summary>
        /// The platform's path and workspace settings.
        /// </summary>
        IConfiguration Configuration { get; }

        /// <summary>
        /// Liefert die vollständige Adresse innerhalb der Laufzeit.
        /// </summary>
        string GetAddress();
    }
}
