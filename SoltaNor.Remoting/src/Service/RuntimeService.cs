/*
 * Gives remoting clients a by-reference view of one IRemoteRuntime. It forwards identity and
 * disposal state and turns the runtime's graphs into GraphService proxies, which lead on to node
 * and port services.
 */
using System;

namespace SoltaNor.Remoting.Service
{
    /// <summary>
    /// Das <see cref="RuntimeService"/> fungiert als Proxy für eine Runtime-Implementierung,
    /// welche die Schnittstelle <see cref="IRemoteRuntime"/> erfüllt.
    /// </summary>
    public class RuntimeService : MarshalByRefObject
    {
        private readonly IRemoteRuntime runtime;

        internal RuntimeService(IRemoteRuntime runtime)
        {
            this.runtime = runtime;
        }


        public int Id
        {
            get
            {
                return runtime.Id;
            }
        }

        public string Name
        {
            get
            {
                return runtime.Name;
            }
        }

        public GraphService[] Graphs
        {
            get
            {
                // The runtime's graph array is read once and each entry is wrapped anew, so a
                // runtime with 2 graphs returns 2 new GraphService objects on every access, and an
                // empty array gives an empty result.
                var remoteGraphs = runtime.Graphs;

                var graphs = new GraphService[remoteGraphs.Length];
                for (int i = 0; i < remoteGraphs.Length; i++)
                {
                    graphs[i] = new GraphService(remoteGraphs[i]);
                }

                return graphs;
            }
        }

        public int CountGraphs
        {
            get
            {
                // Read from the runtime in a separate call, not derived from Graphs.Length.
                return runtime.CountGraphs;
            }
        }

        public bool IsDisposed
        {
            get
            {
                return runtime.IsDisposed;
            }
        }
    }
}
