/*
 * Exposes an INode's id, name, description, type information and threading settings as properties,
 * each getter and setter passing straight through to the node. The DNCategory attributes sort them
 * into Info, Default and Configuration, and DNSortIndex numbers them 1 to 10.
 */
using SoltaNor.Core;

namespace SoltaNor.WinApp.PropertyWrapper
{
    /// <summary>
    /// Shows a node's name, description, type and threading in the grid; edits go to the node.
    /// </summary>
    class NodeWrapper : AbstractWrapper
    {
        /// <summary>
        /// Protected, so derived wrappers reach the same node.
        /// </summary>
        protected readonly INode node;

        public NodeWrapper(INode node)
        {
            this.node = node;
        }

        [DNCategory(DNCategoryTyp.Info)]
        [DNSortIndex(1)]
        public int Id
        {
            get { return node.Id; }
        }

        [DNCategory(DNCategoryTyp.Default)]
        [DNSortIndex(2)]
        public string Name
        {
            get { return node.Name; }
            set { node.Name = value; }
        }

        [DNCategory(DNCategoryTyp.Default)]
        [DNSortIndex(3)]
        public string Description
        {
            get { return node.Description; }
            set { node.Description = value; }
        }

        [DNCategory(DNCategoryTyp.Info)]
        [DNSortIndex(4)]
        public string TypeCaption
        {
            get { return node.TypeCaption; }
        }

        [DNCategory(DNCategoryTyp.Info)]
        [DNSortIndex(5)]
        public string TypeGroup
        {
            get { return node.TypeGroup; }
        }

        [DNCategory(DNCategoryTyp.Info)]
        [DNSortIndex(6)]
        public string TypeDescription
        {
            get { return node.TypeDescription; }
        }

        [DNCategory(DNCategoryTyp.Info)]
        [DNSortIndex(7)]
        public string TypeName
        {
            // Taken from the node's runtime class, not from INode, so it names the concrete node
            // type with its namespace.
            get { return node.GetType().FullName; }
        }

        [DNCategory(DNCategoryTyp.Info)]
        [DNSortIndex(8)]
        public bool IsParallelizable
        {
            // Read-only, unlike Parallelizing below, which is the setting that can be edited.
            get { return node.IsParallelizable; }
        }

        [DNCategory(DNCategoryTyp.Configuration)]
        [DNSortIndex(9)]
        public Parallelizing Parallelizing
        {
            get { return node.Parallelizing; }
            set { node.Parallelizing = value; }
        }

        [DNCategory(DNCategoryTyp.Configuration)]
        [DNSortIndex(10)]
        public string SingleThreadContextId
        {
            get { return node.SingleThreadContextId; }
            set { node.SingleThreadContextId = value; }
        }
    }
}
