/*
 * Static, settable slot that holds one BaseShell shared across the process.
 */
using de.torriren.shell;

namespace SoltaNor.Ext.Shell
{
    public static class ShellRegistry
    {
        public static BaseShell Shell { get; set; }
    }
}
