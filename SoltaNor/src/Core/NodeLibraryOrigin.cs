namespace SoltaNor.Core
{
    /// <summary>
    /// Gibt den Ursprung einer Knoten-Bibliothek an.
    /// </summary>
    public enum NodeLibraryOrigin
    {
        /// <summary>
        /// Where a node library was loaded from; Core is the platform's built-in set.
        /// </summary>
        Core, System, User, AdditionalDirectory, AdditionalAssembly, Implicit
    }
}
