/*
 * Turns the interactions a single reflected member supports into selectable variations, and builds
 * nodes for them. The static constructor fills a shared table once, mapping each Interactions
 * value to a captioned Variation. GetInteractions classifies the member by kind, staticness and
 * writability, and GetVariations looks up each result in the table. CreateNode takes one of those
 * variations back, asks ObjectNodeRegistry for the creator registered under its interaction, calls
 * it with the member and raises NodeCreated with the new node.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using SoltaNor.Core;
using SoltaNor.Ext.Objects.Properties;

namespace SoltaNor.Ext.Objects
{
    public class ObjectMemberNodeFactory : ICustomNodeFactory
    {
        #region ICustomNodeFactory implementation

        /// <summary>
        /// Shared by every instance. Each key appears once, since Dictionary.Add in the static
        /// constructor throws on a duplicate interaction.
        /// </summary>
        private static readonly IDictionary<Interactions, CustomNodeFactoryVariation> allVariations =
            new Dictionary<Interactions, CustomNodeFactoryVariation>();

        static ObjectMemberNodeFactory()
        {
            Variation[] variations = new []
            {
                new Variation(Interactions.Constructor, Resources.Constructor),
                new Variation(Interactions.FieldRead, Resources.ReadField),
                new Variation(Interactions.FieldWrite, Resources.WriteField),
                new Variation(Interactions.PropertyGet, Resources.GetProperty),
                new Variation(Interactions.PropertySet, Resources.SetProperty),
                new Variation(Interactions.MethodCall, Resources.CallMethod),
                new Variation(Interactions.Event, Resources.ReceiveEvent),
                new Variation(Interactions.StaticFieldRead, Resources.ReadStaticField),
                new Variation(Interactions.StaticFieldWrite, Resources.WriteStaticField),
                new Variation(Interactions.StaticPropertyGet, Resources.GetStaticProperty),
                new Variation(Interactions.StaticPropertySet, Resources.SetStaticProperty),
                new Variation(Interactions.StaticMethodCall, Resources.CallStaticMethod),
                new Variation(Interactions.StaticEvent, Resources.ReceiveStaticEvent),
            };
            foreach (var variation in variations)
            {
                allVariations.Add(variation.Interaction, variation);
            }
        }

        /// <summary>
        /// Returns the interactions valid for the member, in the order they are later offered as
        /// variations. These members match no branch and get an empty array, so no variations are
        /// offered for them: a static constructor (a ConstructorInfo is not a MethodInfo), a
        /// property with no accessors, an event lacking add or remove, any other MemberInfo kind,
        /// or null.
        /// </summary>
        private static Interactions[] GetInteractions(MemberInfo member)
        {
            if (member is ConstructorInfo)
            {
                ConstructorInfo cinf = (ConstructorInfo)member;
                if (!cinf.IsStatic)
                {
                    return new [] {Interactions.Constructor};
                }
            }

            if (member is FieldInfo)
            {
                FieldInfo finf = (FieldInfo)member;
                // Readonly and const fields offer only a read. For example, a static readonly
                // field yields just StaticFieldRead.
                if (finf.IsInitOnly || finf.IsLiteral)
                {
                    if (!finf.IsStatic)
                    {
                        return new [] {Interactions.FieldRead};
                    }
                    return new [] {Interactions.StaticFieldRead};
                }
                if (!finf.IsStatic)
                {
                    return new [] {Interactions.FieldRead, Interactions.FieldWrite};
                }
                return new [] {Interactions.StaticFieldRead, Interactions.StaticFieldWrite};
            }

            if (member is PropertyInfo)
            {
                PropertyInfo pinf = (PropertyInfo)member;
                // Passing true includes non-public accessors, so a property with a private setter
                // still offers a set interaction.
                MethodInfo get = pinf.GetGetMethod(true);
                MethodInfo set = pinf.GetSetMethod(true);

                // Staticness is read from each accessor separately, giving the get interaction
                // first and the set interaction second.
                if (get != null && set != null)
                {
                    return new [] 
                    {
                        get.IsStatic?Interactions.StaticPropertyGet:Interactions.PropertyGet,
                        set.IsStatic?Interactions.StaticPropertySet:Interactions.PropertySet,
                    };
                }
                if (get != null)
                {
                    if (!get.IsStatic)
                    {
                        return new [] {Interactions.PropertyGet};
                    }
                    return new [] {Interactions.StaticPropertyGet};
                }
                if (set != null)
                {
                    if (!set.IsStatic)
                    {
                        return new [] {Interactions.PropertySet};
                    }
                    return new [] {Interactions.StaticPropertySet};
                }
            }

            if (member is MethodInfo)
            {
                MethodInfo inf = (MethodInfo)member;
                if (!inf.IsStatic)
                {
                    return new [] {Interactions.MethodCall};
                }
                return new [] {Interactions.StaticMethodCall};
            }

            if (member is EventInfo)
            {
                EventInfo einf = (EventInfo)member;
                MethodInfo add = einf.GetAddMethod(true);
                MethodInfo remove = einf.GetRemoveMethod(true);

                // Staticness is taken from the add accessor.
                if (add != null && remove != null)
                {
                    if (!add.IsStatic)
                    {
                        return new [] {Interactions.Event};
                    }
                    return new [] {Interactions.StaticEvent};
                }
            }

            return new Interactions[0];
        }

        public event EventHandler<FactoryEventArgs> NodeCreated;

        /// <summary>
        /// Being virtual, this lets a derived class act on each node that CreateNode builds.
        /// </summary>
        protected virtual void OnCreated(INode node)
        {
            if (NodeCreated != null)
            {
                NodeCreated(this, new FactoryEventArgs(node));
            }
        }

        public MemberInfo Member { get; private set; }

        /// <summary>
        /// The member is stored without checks; a null member yields no variations.
        /// </summary>
        public ObjectMemberNodeFactory(MemberInfo member)
        {
            this.Member = member;
        }

        /// <summary>
        /// Runs lazily as the caller enumerates. The table lookup cannot miss, because every
        /// interaction GetInteractions returns has an entry.
        /// </summary>
        public IEnumerable<CustomNodeFactoryVariation> GetVariations()
        {
            foreach (var interaction in GetInteractions(Member))
            {
                yield return allVariations[interaction];
            }
        }

        /// <summary>
        /// Expects a variation from GetVariations; the cast throws for any other
        /// CustomNodeFactoryVariation. The creator is looked up at call time, so registrations made
        /// after this factory was built still apply. When none is registered,
        /// InvalidOperationException is thrown and NodeCreated is not raised.
        /// </summary>
        public INode CreateNode(CustomNodeFactoryVariation variation)
        {
            var orv = (Variation)variation;
            MemberInfoNodeCreator creator = ObjectNodeRegistry.GetCreator(orv.Interaction);
            if (creator != null)
            {
                INode node = creator(Member);
                OnCreated(node);
                return node;
            }
            throw new InvalidOperationException(Resources
                                                    .ObjectMemberNodeFactory_CreateNode_NoNodeTypeRegisteredForMemberType);
        }

        #endregion

        /// <summary>
        /// Ties a caption to its interaction, which CreateNode reads back to choose a creator.
        /// </summary>
        private class Variation : CustomNodeFactoryVariation
        {
            public Interactions Interaction { get; private set; }

            public Variation(Interactions interaction, string caption)
                : base(caption)
            {
                this.Interaction = interaction;
            }
        }

        public class FactoryEventArgs : EventArgs
        {
            public INode Node { get; private set; }

            public FactoryEventArgs(INode node)
            {
                this.Node = node;
            }
        }
    }
}
