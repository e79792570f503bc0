/*
 * Plain view model holding the name, type, version and node type count of a node library for the
 * current user.
 */
using SoltaNor.Remoting;
using System;

namespace SoltaNor.Ext.Remoting.Model
{
    public class NodeLibraryViewModel : ViewModelBase, IRemoteNodeLibrary
    {
        public NodeLibraryViewModel(ICurrentUser currentUser) : base(currentUser) { }

        public string Name { get; set; }
        public string Typ { get; set; }
        public Version Version { get; set; }
        public int NodeTypeCount { get; set; }
    }
}
