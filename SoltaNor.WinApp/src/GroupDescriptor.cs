using System.Collections.Generic;
namespace SoltaNor.WinApp
{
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
