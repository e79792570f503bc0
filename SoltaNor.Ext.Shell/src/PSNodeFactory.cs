/*
 * A node factory bound to one descriptor that offers a single variation named "default".
 * CreateNode ignores the variation and builds the node by passing the descriptor to the shared
 * PSNodeRegistry.Creator, which must be assigned first.
 */
using System.Collections.Generic;
using SoltaNor.Core;

namespace SoltaNor.Ext.Shell
{
    public class PSNodeFactory : ICustomNodeFactory
    {
        public PSNodeDescriptor Descriptor { get; private set; }
        
        public PSNodeFactory(PSNodeDescriptor descriptor)
        {
            Descriptor = descriptor;
        }        

        public IEnumerable<CustomNodeFactoryVariation> GetVariations()
        {
            yield return new CustomNodeFactoryVariation("default");
        }

        public INode CreateNode(CustomNodeFactoryVariation variation)
        {
            return PSNodeRegistry.Creator.Invoke(Descriptor);
        }
    }
}
