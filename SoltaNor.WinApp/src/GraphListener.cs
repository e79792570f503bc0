using System;
using SoltaNor.Core;
using SoltaNor.Model;

namespace SoltaNor.WinApp
{
    /// <summary>
    /// Dieser Listener passt die Vektorposition der Knoten so an, dass jeder Knoten von der
    /// ViewPort nur durch Scrollen in die horizontale Richtung, nicht aber durch Scrollen in
    /// vertikale Richtung erreicht werden kann.
    /// 
    /// Regeln für den Listener
    /// 
    /// - Sobald ein Knoten einem Graphen hinzugefügt wird, muss dieser Knoten
    ///   von der ViewPort auf die gültige Position überprüft und ggf. angepasst werden.
    /// </summary>
    class GraphListener
    {
        /// <summary>
        /// Keeps the core so that node additions can be passed to its ViewPortManager.
        /// </summary>
        private readonly GUICore core;

        public GraphListener(GUICore core)
        {
            this.core = core;
            // The handler for a document change is empty, so switching documents triggers no
            // position check.
            core.CurrentDocument += GUICore_CurrentDocument;
            core.Runtime.GraphAffected += Runtime_GraphAffected;
        }

        private void GUICore_CurrentDocument(object sender, EventArgs e)
        {
        }

        private void Runtime_GraphAffected(object sender, GraphEventArgs e)
        {
            // Only Added and Removed are handled; any other Affection value is ignored and leaves
            // the subscriptions as they are.
            switch (e.Typ)
            {
                case Affection.Added:
                    // Subscribing per graph means only nodes added to graphs reported as Added get
                    // their position checked.
                    e.Graph.ChildAdded += Graph_ChildAdded;
                    e.Graph.ChildRemoved += Graph_ChildRemoved;
                    GraphAdded(e.Runtime, e.Graph);
                    break;
                case Affection.Removed:
                    // Unsubscribing on removal stops the listener from reacting to a graph the
                    // runtime has dropped and from keeping it referenced.
                    e.Graph.ChildAdded -= Graph_ChildAdded;
                    e.Graph.ChildRemoved -= Graph_ChildRemoved;
                    GraphRemoved(e.Runtime, e.Graph);
                    break;
            }
        }

        private void Graph_ChildAdded(object sender, ChildEventArgs<IGraph, INode> e)
        {
            NodeAdded(e.Parent, e.Child);
        }

        private void Graph_ChildRemoved(object sender, ChildEventArgs<IGraph, INode> e)
        {
            NodeRemoved(e.Parent, e.Child);
        }

        private void GraphAdded(IRuntime runtime, IGraph graph)
        {
        }

        private void GraphRemoved(IRuntime runtime, IGraph graph)
        {
        }

        private void NodeAdded(IGraph g, INode n)
        {
            // Every node added to a tracked graph goes through the viewport check, which may move
            // it.
            core.ViewPortManager.CheckNode(n);
        }

        private void NodeRemoved(IGraph graph, INode n)
        {
        }
    }
}
