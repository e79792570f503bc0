/*
 * Assembly-level attribute that stores a descriptor type and an initialisation method name exactly
 * as given, without checking them.
 */
using System;

namespace SoltaNor.Core
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class NodeLibDescriptorAttribute : Attribute
    {
        private readonly Type descriptorType;
        /// <summary>
        /// Stored as a plain string; nothing here checks that a method with this name exists on
        /// DescriptorType.
        /// </summary>
        private readonly string initializeMethod;

        public NodeLibDescriptorAttribute(Type descriptorType, string initializeMethod)
        {
            this.descriptorType = descriptorType;
            this.initializeMethod = initializeMethod;
        }

        
        public Type DescriptorType
        {
            get { return descriptorType; }
        }

        
        public string InitializeMethod
        {
            get { return initializeMethod; }
        }
    }
}
