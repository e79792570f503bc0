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
            // Each interaction kind maps to exactly one creator, so the factory builds the
            // matching node type when a member is dropped for that interaction.
            ObjectNodeRegistry.RegisterCreator(Interactions.Construct, NConstructor.Creator);
            ObjectNodeRegistry.RegisterCreator(Interactions.Read, NRead.Creator);
            ObjectNodeRegistry.RegisterCreator(Interactions.Write, NWrite.Creator);
            ObjectNodeRegistry.RegisterCreator(Interactions.Call, NMethod.Creator);
            ObjectNodeRegistry.RegisterCreator(Interactions.Get, NGet.Creator);
            ObjectNodeRegistry.RegisterCreator(Interactions.Set, NSet.Creator);
            ObjectNodeRegistry.RegisterCreator(Interactions.Event, NEvent.Creator);
            // Static interactions get their own node types because those nodes carry no instance
            // port and validate that the member is static.
            ObjectNodeRegistry.RegisterCreator(Interactions.ReadStatic, NStaticRead.Creator);
            ObjectNodeRegistry.RegisterCreator(Interactions.WriteStatic, NStaticWrite.Creator);
            ObjectNodeRegistry.RegisterCreator(Interactions.CallStatic, NStaticMethod.Creator);
            ObjectNodeRegistry.RegisterCreator(Interactions.GetStatic, NStaticGet.Creator);
            ObjectNodeRegistry.RegisterCreator(Interactions.SetStatic, NStaticSet.Creator);
            ObjectNodeRegistry.RegisterCreator(Interactions.EventStatic, NStaticEvent.Creator);
            /* TypeOperations */
            ObjectNodeRegistry.RegisterCreator(TypeOperations.Cast, NCast.Creator);
        }
    }
}
