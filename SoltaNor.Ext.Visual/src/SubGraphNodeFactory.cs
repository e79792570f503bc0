/*
 * Creates subgraph nodes through the base factory and gives each the module file, which the node
 * loads when it is activated.
 */
using System;
using SoltaNor.Core;
using SoltaNor.Core.Nodes;

namespace SoltaNor.Ext.Visual {
    public class SubGraphNodeFactory : DefaultNodeFactory {
        public String ModuleFile { get; private set; }
        public SubGraphNodeFactory(Type nodeType, NodeFactory defaultFactory, string file) : base(nodeType, defaultFactory) {
            ModuleFile = file;
        }

        public override INode CreateNode(CustomNodeFactoryVariation variation) {
            // The cast needs the node type given to the constructor to produce an NSubGraph; any
            // other type throws InvalidCastException here.
            NSubGraph node = (NSubGraph)base.CreateNode(variation);
            node.PrepareForLoadingModuleOnActivation(ModuleFile);

            return node;
        }
    }
}
