/*
 * Keeps two process-wide tables of node creators, one keyed by member interaction and one by type
 * operation, which ObjectMemberNodeFactory queries when it builds nodes.
 */
using System.Collections.Generic;
using SoltaNor.Core;

namespace SoltaNor.Ext.Objects
{
    public static class ObjectNodeRegistry
    {
        /// <summary>
        /// Registering again under the same key replaces the earlier creator instead of throwing.
        /// </summary>
        public static void RegisterCreator(Interactions interaction, MemberInfoNodeCreator creator)
        {
            miNodeCreators[interaction] = creator;
        }

        public static void RegisterCreator(TypeOperations operation, TypeNodeCreator creator)
        {
            tNodeCreators[operation] = creator;
        }

        /// <summary>
        /// Returns null rather than throwing when no creator is registered, so callers check the
        /// result before invoking it.
        /// </summary>
        public static MemberInfoNodeCreator GetCreator(Interactions interaction)
        {
            try
            {
                return miNodeCreators[interaction];
            }
            catch (KeyNotFoundException)
            {
                return null;
            }
        }

        public static TypeNodeCreator GetCreator(TypeOperations operation)
        {
            try
            {
                return tNodeCreators[operation];
            }
            catch (KeyNotFoundException)
            {
                return null;
            }
        }

        private static readonly Dictionary<Interactions, MemberInfoNodeCreator> miNodeCreators =
            new Dictionary<Interactions, MemberInfoNodeCreator>();

        private static readonly Dictionary<TypeOperations, TypeNodeCreator> tNodeCreators =
            new Dictionary<TypeOperations, TypeNodeCreator>();
    }
}
