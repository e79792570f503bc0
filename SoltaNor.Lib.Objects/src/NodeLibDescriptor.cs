/*
 * Two assembly attributes name the resource class holding node-info texts and point to
 * NodeLibDescriptor.InitializeNodeLib as this library's setup entry. That method binds each
 * interaction kind to a static Creator, which turns a reflected member into its node.
 */
[assembly: SoltaNor.Core.NodeInfoResourceClass(typeof(SoltaNor.Lib.Objects.Properties.Resources))]
[assembly: SoltaNor.Core.NodeLibDescriptor(typeof(SoltaNor.Lib.Objects.NodeLibDescriptor), "InitializeNodeLib")]

namespace SoltaNor.Lib.Objects {
    using SoltaNor.Core;
    using SoltaNor.Ext.Objects;
    using SoltaNor.Lib.Objects.Properties;

    /// <summary>
    /// Describes the library of SoltaNor.Lib.Objects.
    /// </summary>
    public static class NodeLibDescriptor {
        /// <summary>
        /// Initializes the library of SoltaNor.Lib.Objects with the help of the given factory.
        /// </summary>
        /// <param name="factory">A NodeFactory.</param>
        public static void InitializeNodeLib(NodeFactory factory) {
            // Each Creator casts the MemberInfo to one reflection type (NConstructor to
            // ConstructorInfo, NRead to FieldInfo). So a creator must be paired with the
            // interaction whose members have that type, or creation throws InvalidCastException.
            ObjectNodeRegistry.RegisterCreator(Interactions.Constructor, NConstructor.Creator);
            ObjectNodeRegistry.RegisterCreator(Interactions.FieldRead, NRead.Creator);
            ObjectNodeRegistry.RegisterCreator(Interactions.FieldWrite, NWrite.Creator);
            ObjectNodeRegistry.RegisterCreator(Interactions.MethodCall, NMethod.Creator);
            ObjectNodeRegistry.RegisterCreator(Interactions.PropertyGet, NGet.Creator);
            ObjectNodeRegistry.RegisterCreator(Interactions.PropertySet, NSet.Creator);
            ObjectNodeRegistry.RegisterCreator(Interactions.Event, NEvent.Creator);
            // NStaticRead has no instance port and calls Activate in InitPorts, so it is scheduled
            // without an incoming object.
            ObjectNodeRegistry.RegisterCreator(Interactions.StaticFieldRead, NStaticRead.Creator);
            ObjectNodeRegistry.RegisterCreator(Interactions.StaticFieldWrite, NStaticWrite.Creator);
            ObjectNodeRegistry.RegisterCreator(Interactions.StaticMethodCall, NStaticMethod.Creator);
            ObjectNodeRegistry.RegisterCreator(Interactions.StaticPropertyGet, NStaticGet.Creator);
            ObjectNodeRegistry.RegisterCreator(Interactions.StaticPropertySet, NStaticSet.Creator);
            ObjectNodeRegistry.RegisterCreator(Interactions.StaticEvent, NStaticEvent.Creator);
            /* TypeOperations */
            ObjectNodeRegistry.RegisterCreator(TypeOperations.Cast, NCast.Creator);
        }
    }
}
