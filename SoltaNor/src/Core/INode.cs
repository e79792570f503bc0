using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml.Serialization;
using SoltaNor.Model;
using SoltaNor.Persistence;

namespace SoltaNor.Core
{
    /// <summary>
    /// Eine Verarbeitungseinheit innerhalb eines Netzwerkes.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Siehe auch:
    /// - <see cref="IPort"/>: Eine Eingangs- oder Ausgangsschnittstelle des Knotens.
    /// - <see cref="IGraph"/>: Ein Netzwerke, die Knoten mit Hilfe von Verbindungen zwischen den Schnittstellen verknüpft.
    /// </para>
    /// </remarks>
    public interface INode : IChild<IGraph, INode>, IParent<INode, IPort>, IExtensible<INode>, IComparable<INode>
    {
        /// <summary>
        /// Tritt vor dem Start eines Thread für einen Aktivierung auf.
        /// </summary>
        event EventHandler BeforeActivation;

        /// <summary>
        /// Tritt vor der Reaktivierung eines Knotens auf.
        /// Die Reaktivierung kommt zustande, wenn der Knoten bereits
        /// aktiv ist und erneut ein Aktivierungssignal auftritt.
        /// (Dies entspricht dem Eintreffen eines neuen Tokens an
        /// einem inaktiven Knoten.)
        /// Wenn die Reaktivierung abgelehnt wird, besteht die Möglichkeit,
        /// den Knoten stumm zu schalten. In dem Fall kommt es nicht
        /// zu einer erneuten Aktivierung.
        /// Der Reaktivator muss vor dem Blockieren in den Queue-Modus
        /// schalten.
        /// </summary>
        event EventHandler BeforeReactivation;

        /// <summary>
        /// Tritt nach Abschluss der Ausführung des Thread für einen Aktivierung auf.
        /// </summary>
        event EventHandler AfterActivation;

        /// <summary>
        /// Signaleingang. Aktiviert den Knoten und läßt ihn arbeiten.
        /// </summary>
        void Activate();

        /// <summary>
        /// Erzeugt eine Kopie des Knotens im gleichen Netzwerk.
        /// </summary>
        /// <returns>Die Kopie des Knotens.</returns>
        INode Duplicate();

        /// <summary>
        /// Erzeugt eine Kopie des Knotens im angegebenen Netzwerk.
        /// </summary>
        /// <param name="parent">Das neue Eltern-Netzwerk der neuen Kopie.</param>
        /// <returns>Die Kopie des Knotens.</returns>
        INode Duplicate(IGraph parent);

        /// <summary>
        /// Liefert die aktive Verarbeitung-Tthread.
        /// </summary>
        Thread ActiveThread { get; }

        /// <summary>
        /// Liefert die Befehle, die auf dem Knoten ausführbar sind.
        /// </summary>
        IDictionary<string, string> Commands { get; }

        /// <summary>
        /// Liefert die absolute Adresse des Knotens innerhalb der Laufzeit.
        /// </summary>
        /// <returns>Die absolute Adresse des Knotens.</returns>
        string GetAddress();

        IGraph Graph { get; }

        /// <summary>
        /// True when the node is due for activation, for example after a new token has arrived.
        /// </summary>
        bool IsActivationRequired { get; }

        /// <summary>
        /// Ein Wert, der anzeigt, ob der Knoten noch aktiv ist.
        /// </summary>
        bool IsActive { get; }

        /// <summary>
        /// Isoliert den Knoten. Das blockiert die Reaktivierung und die Tokens an den Port, 
        /// sodass nicht mehr auf den Knoten reagiert wird.
        /// </summary>
        void Isolate();

        /// <summary>
        /// Whether the node may run on a thread other than the caller's.
        /// </summary>
        bool IsParallelizable { get; }

        /// <summary>
        /// Synchron runs on the caller's thread, SingleThreaded runs inside the context named by
        /// SingleThreadContextId, and MultiThreaded runs on the thread manager.
        /// </summary>
        Parallelizing Parallelizing { get; set; }
        
        /// <summary>
        /// The id of the ISingleThreadContext that runs this node; it is only used with
        /// Parallelizing.SingleThreaded.
        /// </summary>
        string SingleThreadContextId { get; set; }

        /// <summary>
        /// Ein Wert, der anzeigt, ob die Ausführung des Knotens unterbrochen werden soll/wurde.
        /// </summary>
        bool IsWorkAborted { get; set; }

        /// <summary>
        /// Liefert die Metadaten des Knotens.
        /// </summary>
        NodeInfoAttribute NodeInfo { get; }

        /// <summary>
        /// Wird aufgerufen, wenn die Portvorgaben initialisiert sind.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Hier können die Portfunktionen zugewiesen werden.
        /// </para>
        /// </remarks>
        void OnInitPortDefaults();

        /// <summary>
        /// Aufruf eines Knotens mit dem Standard-Kommando aus der Knoteninformation.
        /// </summary>
        void OnDefaultCommand();

        /// <summary>
        /// Aufruf eines Knotens mit einem Kommando.
        /// </summary>
        /// <param name="command">Ein Kommando-Bezeichner</param>
        void OnCommand(string command);

        /// <summary>
        /// Der Name des Knoten-Typ im Designer (leitet sich vom Namen der Klasse ab).
        /// </summary>
        string TypeCaption { get; }

        /// <summary>
        /// Die Beschreibung des Knoten im Designer (leitet sich vom Kommentar an der Klasse ab).
        /// </summary>
        string TypeDescription { get; }

        /// <summary>
        /// Die Gruppe, in der der Knoten im Designer gelistet wird (steht im Assembly-Attribut mit Typ <see cref="NodeGroupAttribute"/>).
        /// </summary>
        string TypeGroup { get; }
    }

    public enum Parallelizing { Synchron, SingleThreaded, MultiThreaded }
}
