using System;
using System.Collections.Generic;
using SoltaNor.Core;

namespace SoltaNor.Ext.Visual
{
    /// <summary>
    /// Node factory for drag and drop of one node type: it offers a single variation and creates
    /// the node through the runtime's NodeFactory.
    /// </summary>
    public class DefaultNodeFactory : ICustomNodeFactory
    {
        private readonly Type nodeType;
        private readonly NodeFactory factory;

        public DefaultNodeFactory(Type nodeType, NodeFactory factory)
        {
            this.nodeType = nodeType;
            this.factory = factory;
        }

        public IEnumerable<CustomNodeFactoryVariation> GetVariations()
        {
            return new[] { new CustomNodeFactoryVariation(nodeType.Name) };
        }

        public virtual INode CreateNode(CustomNodeFactoryVariation variation)
        {
            return factory.LoadNode(nodeType);
        }
    }
}
