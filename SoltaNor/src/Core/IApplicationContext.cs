namespace SoltaNor.Core
{
    /// <summary>
    /// Eine Schnittstelle für Anwendungen, die auf der Plattform basieren.
    /// </summary>
    public interface IApplicationContext
    {
        /// <summary>
        /// Verarbeitet ein Skript, das als Text vorliegt.
        /// </summary>
        /// <returns>Ergebnis der Verarbeitung</returns>
        /// <remarks>Es wird empfohlen, die Ergebnisse des Skriptes als <see cref="SoltaNor.CoreModule.Nodes.ConstNode"/> an einen
        /// Ausgangsport zu übergeben.</remarks>
        /// <param name="script">Das auszuführende Skript</param>
        string ExecuteScript(string script);

        /// <summary>
        /// Takes the graph out of this application's set of graphs.
        /// </summary>
        void RemoveGraph(IGraph graph);
    }
}
