/*
 * Runspace configuration for the SoltaNors shell. It registers the DNConfiguration and DNRuntime
 * providers and loads type and format data from ps1xml files.
 */
using System.IO;
using System.Management.Automation.Runspaces;
using System.Windows.Forms;
using SoltaNor.Ext.Shell.Providers;

namespace SoltaNor.Ext.Shell
{
    public class DNRunspaceConfiguration : RunspaceConfiguration
    {
        public DNRunspaceConfiguration()
        {
            Providers.Append(new ProviderConfigurationEntry("DNConfiguration", typeof(ConfigurationProvider), "none"));
            Providers.Append(new ProviderConfigurationEntry("DNRuntime", typeof(RuntimeProvider), "none"));
            
            // Both ps1xml paths are built from Application.StartupPath rather than the current
            // directory, so the scripts folder must sit beside the executable.
            Types.Append(new TypeConfigurationEntry("SoltaNor Types", Path.Combine(Application.StartupPath, @"scripts\SoltaNors.types.ps1xml")));
            Formats.Append(new FormatConfigurationEntry("SoltaNor Formats", Path.Combine(Application.StartupPath, @"scripts\SoltaNors.format.ps1xml")));
        }

        public override string ShellId
        {
            get { return "SoltaNors"; }
        }
    }
}
