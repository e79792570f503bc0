using System.Threading;

namespace SoltaNor.Core
{
    /// <summary>
    /// Ein Kontext, der für inkompatible Knoten und Knoten-Architekturen
    /// genutzt wird, die sonst nur mit einem einzigen Thread ablauffähig sind.
    /// </summary>
    public interface ISingleThreadContext
    {
        /// <summary>
        /// An identifier for the context.
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Schedules an asynchronous task for execution in the context.
        /// </summary>
        /// <param name="task">The task to invoke.</param>
        void InvokeAsync(ThreadStart task);

        /// <summary>
        /// Schließt den Kontext.
        /// </summary>
        void Close();
    }
}
