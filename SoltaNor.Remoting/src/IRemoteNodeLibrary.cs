/*
 * Describes a node library by name, type, version and node count; only BasePath is read-only.
 */
using System;

namespace SoltaNor.Remoting
{
    public interface IRemoteNodeLibrary
    {
        string Name { get; set; }
        string Typ { get; set; }
        Version Version { get; set; }
        int NodeTypeCount { get; set; }
        string BasePath { get; }
    }
}
