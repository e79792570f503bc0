using System;
using System.Collections.Generic;


namespace SoltaNor.Remoting.Service
{
    /// <summary>
    /// Forwards every member to the wrapped node at call time. As a MarshalByRefObject it stays in
    /// its own domain, and callers receive a proxy.
    /// </summary>
    public class NodeService : MarshalByRefObject
    {
        private readonly IRemoteNode node;

        /// <summary>
        /// Created by GraphService.Nodes, one new instance per node on every read.
        /// </summary>
        internal NodeService(IRemoteNode node)
        {
            this.node = node;
        }

        public int Id
        {
            get { return node.Id; }
        }

        public string Name
        {
            get { return node.Name; }
        }

        public string Description
        {
            get { return node.Description; }
        }

        public bool IsDisposed
        {
            get { return node.IsDisposed; }
        }

        /// <summary>
        /// Ruft die Kommandos, welche vom Knoten unterstützt werden, ab.
        /// </summary>
        public IDictionary<string, string> Commands
        {
            get { return node.Commands; }
        }

        /// <summary>
        /// Ruft ein boolean-Wert ab, welcher angibt, ob der Knoten angesteuert wurde, 
        /// um einen Dauerbetrieb zu simulieren.
        /// </summary>
        public bool IsActive
        {
            get { return node.IsActive; }
        }

        /// <summary>
        /// Ruft den Titel des Knotentyps ab.
        /// </summary>
        public string TypeCaption
        {
            get { return node.TypeCaption; }
        }

        /// <summary>
        /// Ruft die Beschreibung des Knotentyps ab.
        /// </summary>
        public string TypeDescription
        {
            get { return node.TypeDescription; }
        }

        /// <summary>
        /// Ruft den Gruppennamen des Knotentyps ab.
        /// </summary>
        public string TypeGroup
        {
            get { return node.TypeGroup; }
        }

        /// <summary>
        /// Löst die Ausführung eines benutzerdefinierten Kommandos aus.
        /// </summary>
        /// <param name="command">Das auszuführende Kommando.</param>
        public void OnCommand(string command)
        {
            // The command string is passed on without any check here.
            node.OnCommand(command);
        }

        /// <summary>
        /// Löst die Ausführung des Standardkommandos aus.
        /// </summary>
        public void OnDefaultCommand()
        {
            node.OnDefaultCommand();
        }

        /// <summary>
        /// Ruft die Aktivierungsmethode des Knotens auf,
        /// so dass diese einen einmaligen Simulationsdurchlauf ausführt.
        /// </summary>
        public void Activate()
        {
            node.Activate();
        }
        
        /// <summary>
        /// Ruft die Eingangsports am Knoten ab.
        /// </summary>
        public InPortService[] InPorts
        {
            get
            {
                var remoteInPorts = node.InPorts;

                // Creates new InPortService wrappers on every read, so comparing references
                // between two reads fails. The order and length match node.InPorts, and zero ports
                // gives an empty array.
                var inPorts = new InPortService[remoteInPorts.Length];
                for (int i = 0; i < remoteInPorts.Length; i++)
                {
                    inPorts[i] = new InPortService(remoteInPorts[i]);
                }

                return inPorts;
            }
        }

        /// <summary>
        /// Ruft die Ausgangsports am Knoten ab.
        /// </summary>
        public OutPortService[] OutPorts
        {
            get
            {
                var remoteOutPorts = node.OutPorts;

                // Same as InPorts: new wrappers on every read, in the order of node.OutPorts.
                var outPorts = new OutPortService[remoteOutPorts.Length];
                for (int i = 0; i < remoteOutPorts.Length; i++)
                {
                    outPorts[i] = new OutPortService(remoteOutPorts[i]);
                }

                return outPorts;
            }
        }
    }
}
