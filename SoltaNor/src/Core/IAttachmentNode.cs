namespace SoltaNor.Core
{
    /// <summary>
    /// Ein Knoten, der ein angehängtes Objekt bereitstellt.
    /// </summary>
    public interface IAttachmentNode : INode
    {
        /// <summary>
        /// Das angehängte Objekt.
        /// </summary>
        object Attachment { get; }
    }
}
