// Stand-in for the Windows PowerShell 1.0-style runspace configuration types
// (System.Management.Automation.Runspaces.RunspaceConfiguration and its entry types), which
// PowerShellStandard.Library lacks. Only the members that 008 DNRunspaceConfiguration calls:
// the entries are collected and nothing reads them, as no PowerShell engine runs here.
using System;
using System.Collections.ObjectModel;

namespace System.Management.Automation.Runspaces
{
    public abstract class RunspaceConfiguration
    {
        public abstract string ShellId { get; }

        public RunspaceConfigurationEntryCollection<ProviderConfigurationEntry> Providers { get; } = new RunspaceConfigurationEntryCollection<ProviderConfigurationEntry>();

        public RunspaceConfigurationEntryCollection<TypeConfigurationEntry> Types { get; } = new RunspaceConfigurationEntryCollection<TypeConfigurationEntry>();

        public RunspaceConfigurationEntryCollection<FormatConfigurationEntry> Formats { get; } = new RunspaceConfigurationEntryCollection<FormatConfigurationEntry>();
    }

    public class RunspaceConfigurationEntryCollection<T> : Collection<T>
    {
        public void Append(T item)
        {
            Add(item);
        }
    }

    public abstract class RunspaceConfigurationEntry
    {
        protected RunspaceConfigurationEntry(string name) { }
    }

    public sealed class ProviderConfigurationEntry : RunspaceConfigurationEntry
    {
        public ProviderConfigurationEntry(string name, Type implementingType, string helpFileName) : base(name) { }
    }

    public sealed class TypeConfigurationEntry : RunspaceConfigurationEntry
    {
        public TypeConfigurationEntry(string name, string fileName) : base(name) { }
    }

    public sealed class FormatConfigurationEntry : RunspaceConfigurationEntry
    {
        public FormatConfigurationEntry(string name, string fileName) : base(name) { }
    }
}
