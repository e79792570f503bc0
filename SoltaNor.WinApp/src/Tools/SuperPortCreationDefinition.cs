using SoltaNor.WinApp.PropertyWrapper;

namespace SoltaNor.WinApp.Tools
{
    /// <summary>
    /// One port that crosses the border of a group of nodes becoming a sub-graph module: the inner
    /// node and port it belongs to, and the name and position it gets as a super port of the
    /// module. Shown in the property grid of SubGraphCreationForm.
    /// </summary>
    internal class SuperPortCreationDefinition : AbstractWrapper
    {
        private readonly string parentNodeType;
        private readonly string parentNodeName;
        private readonly string portName;

        public SuperPortCreationDefinition(string parentNodeType, string parentNodeName, string portName)
        {
            this.parentNodeType = parentNodeType;
            this.parentNodeName = parentNodeName;
            this.portName = portName;
            SuperPortName = portName;
        }

        [DNCategory(DNCategoryTyp.Info), DNSortIndex(1)]
        public string ParentNodeType
        {
            get { return parentNodeType; }
        }

        [DNCategory(DNCategoryTyp.Info), DNSortIndex(2)]
        public string ParentNodeName
        {
            get { return parentNodeName; }
        }

        [DNCategory(DNCategoryTyp.Info), DNSortIndex(3)]
        public string PortName
        {
            get { return portName; }
        }

        [DNCategory(DNCategoryTyp.SuperPort), DNSortIndex(4)]
        public string SuperPortName { get; set; }

        [DNCategory(DNCategoryTyp.SuperPort), DNSortIndex(5)]
        public int SuperSortIndex { get; set; }

        public override string ToString()
        {
            return SuperPortName + " (" + parentNodeName + "." + portName + ")";
        }
    }
}
