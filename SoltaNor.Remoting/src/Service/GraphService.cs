/*
 * Exposes one IRemoteGraph to remoting clients as a MarshalByRefObject, so callers work through a
 * proxy and every call is forwarded to the wrapped graph in the hosting domain. Nodes are
 * rewrapped as NodeService objects so they are also reached by reference.
 */
using System;
using System.Collections.Generic;


namespace SoltaNor.Remoting.Service
{
    public class GraphService : MarshalByRefObject
    {
        private readonly IRemoteGraph graph;

        /// <summary>
        /// Internal, so instances come from this assembly, for example from RuntimeService.Graphs.
        /// </summary>
        internal GraphService(IRemoteGraph graph)
        {
            this.graph = graph;
        }


        public int Id
        {
            get
            {
                return graph.Id;
            }
        }

        public string Name
        {
            get
            {
                return graph.Name;
            }
        }

        public string Description
        {
            get
            {
                return graph.Description;
            }
        }

        public IDictionary<string, RemoteTokenState> GraphStateFlags
        {
            get
            {
                return graph.GraphStateFlags;
            }
        }

        /// <summary>
        /// Ruft die im Graphen befindlichen Knoten ab.
        /// </summary>
        public NodeService[] Nodes
        {
            get
            {
                // Reads graph.Nodes once and builds fresh wrappers on every get, so two reads give
                // distinct NodeService objects; three nodes yield three entries.
                var remoteNodes = graph.Nodes;

                var nodes = new NodeService[remoteNodes.Length];
                for (int i = 0; i < remoteNodes.Length; i++)
                {
                    nodes[i] = new NodeService(remoteNodes[i]);
                }

                return nodes;
            }
        }

        public bool IsDisposed
        {
            get
            {
                return graph.IsDisposed;
            }
        }

        public void ActivateNodes()
        {
            graph.ActivateNodes();
        }
    }
}
