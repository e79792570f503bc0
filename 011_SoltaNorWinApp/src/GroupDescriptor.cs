using System.Collections.Generic;
namespace SoltaNor.WinApp
{
    /// <summary>
    /// Beschreibung einer Gruppe mit Top and Left Position
    /// </summary>
    internal class GroupDescriptor
    {
        /// <summary>
        /// Public readonly fields; a descriptor's position cannot change after construction.
        /// </summary>
        public readonly int top;
        public readonly int left;

        public GroupDescriptor(int top, int left)
        {
            this.top = top;
            this.left = left;
        }
    }

    /// <summary>
    /// Defines interface for a collection of <see cref="GroupDescriptor"/> values.
    /// </summary>
    internal interface IGroupDescriptorCollection
    {
        /// <summary>
        /// Add the Groupdescriptor
        /// </summary>
        /// <param name="gd"></param>
        void AddGroupDescriptor(GroupDescriptor gd);

        /// <summary>
        /// A collection of the group descriptors maintained within this IGroupDescriptorCollection.
        /// </summary>
        IList<GroupDescriptor> Groups
        { get; }
    }
}
