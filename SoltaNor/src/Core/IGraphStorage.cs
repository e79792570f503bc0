using System;
using SoltaNor.Model;

namespace SoltaNor.Core
{
    /// <summary>
    /// A service to restore or store graph structures.
    /// </summary>
    public interface IGraphStorage
    {
        /// <summary>
        /// Restores the graph from the storage.
        /// </summary>
        /// <returns>The restored graph.</returns>
        IGraph Restore(params IExtension<IGraph>[] extensions);

        /// <summary>
        /// Restores a graph extension from the storage into an existing graph object.
        /// </summary>
        /// <param name="graph">The graph for the extension to restore.</param>
        /// <param name="extension">The extension to restore within the given graph.</param>
        void RestoreGraphExtension(IGraph graph, IExtension<IGraph> extension);

        /// <summary>
        /// Restores node extensions from the storage into the nodes within the given graph and all sub-graphs.
        /// </summary>
        /// <param name="graph">The graph within which the extension should be restored.</param>
        /// <param name="nodeExtensionIds">The names of the extensions that should be restored.</param>
        void RestoreNodeExtensions(IGraph graph, params string[] nodeExtensionIds);

        /// <summary>
        /// Restores node extensions from the storage into the nodes within the given graph and all sub-graphs.
        /// </summary>
        /// <param name="graph">The graph within which the extension should be restored.</param>
        /// <param name="nodeExtensionTypes">The types of the extensions that should be restored.</param>
        void RestoreNodeExtensions(IGraph graph, params Type[] nodeExtensionTypes);

        /// <summary>
        /// Restores port extensions from the storage into the ports within the given graph and all sub-graphs.
        /// </summary>
        /// <param name="graph">The graph within which the extension should be restored.</param>
        /// <param name="portExtensionIds">The names of the extensions that should be restored.</param>
        void RestorePortExtensions(IGraph graph, params string[] portExtensionIds);

        /// <summary>
        /// Restores port extensions from the storage into the ports within the given graph and all sub-graphs.
        /// </summary>
        /// <param name="graph">The graph within which the extension should be restored.</param>
        /// <param name="portExtensionTypes">The types of the extensions that should be restored.</param>
        void RestorePortExtensions(IGraph graph, params Type[] portExtensionTypes);

        /// <summary>
        /// Stores the given graph into the storage.
        /// </summary>
        /// <param name="graph">The graph to store.</param>
        void Store(IGraph graph);
    }
}
