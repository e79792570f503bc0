using System;
using System.Diagnostics;
using System.Linq;
using SoltaNor.Core;

namespace SoltaNor.Ext.Remoting
{
    /// <summary>
    /// This class is responsible in order to grant the hosting process the permission to listen for HTTP requests.
    /// </summary>
    public class PermissionManager
    {
        /// <summary>
        /// Holds the SoltaNor remoting configuration.
        /// </summary>
        private readonly RemoteConfiguration config;

        /// <summary>
        /// Creates an instance of this class.
        /// </summary>
        /// <param name="config">The SoltaNor remoting configuration.</param>
        public PermissionManager(RemoteConfiguration config)
        {
            this.config = config;
        }

        /// <summary>
        /// Checks if current user has permission to listen on assigned port.
        /// </summary>
        /// <returns><c>True</c> if current user has permission; otherwise, <c>False</c>.</returns>
        public bool CheckPermission()
        {
            // netsh lists the existing URL reservations, and the text output is searched below.
            // This ties the check to netsh being available and to its output format.
            ProcessStartInfo psi = new ProcessStartInfo("netsh", "http show urlacl");
            // Shell execution must be off for the redirections below to work.
            psi.UseShellExecute = false;
            psi.RedirectStandardInput = true;
            psi.RedirectStandardOutput = true;
            psi.CreateNoWindow = true;
            psi.WindowStyle = ProcessWindowStyle.Hidden;
            Process proc = Process.Start(psi);
            // All output is read before waiting, so a full output pipe cannot block the child
            // while this process waits for it to exit.
            string allPermissions = proc.StandardOutput.ReadToEnd();
            proc.WaitForExit();

            string needle = String.Format("http://+:{0}/", config.Port);

            // The match requires the " : " separator before the URL and a line break right after
            // it. A reservation for a sub-path on the same port therefore does not count.
            return allPermissions.Contains(" : " + needle + Environment.NewLine);
        }

        /// <summary>
        /// Grants current user permission to listen on assigned port
        /// </summary>
        /// <returns><c>True</c> if user has permission after function call; otherwise, <c>False</c></returns>
        public bool GrantPermission()
        {
            // An existing reservation returns early, so no elevated netsh process is started.
            if (CheckPermission())
                return true;

            ProcessStartInfo psi = new ProcessStartInfo(
                    "netsh",
                    String.Format("http add urlacl url=http://+:{0}/ sddl=D:(A;;GX;;;WD)", config.Port)
               );

            // Shell execution is needed for the "runas" verb to take effect. Output is not
            // captured, and only the exit code is used.
            psi.UseShellExecute = true;
            psi.CreateNoWindow = true;
            psi.WindowStyle = ProcessWindowStyle.Hidden;

            // On major version 6 and above the verb requests elevation. If the user declines the
            // prompt, Process.Start throws instead of returning a non-zero exit code.
            if (Environment.OSVersion.Version.Major >= 6)
                psi.Verb = "runas"; // Start process with elevation

            Process proc = Process.Start(psi);
            proc.WaitForExit();

            // Exit code 0 is the only success signal. Any other code is logged and reported as
            // false.
            if (proc.ExitCode == 0)
            {
                CoreTrace.Info(100304, Properties.Resources.PermissionManager_PermissionGranted);
                return true;
            }
            else
            {
                CoreTrace.Warning(100305, Properties.Resources.PermissionManager_FailedGrantingPermission, proc.ExitCode);
                return false;
            }
        }

        /// <summary>
        /// Deletes permission to listen on assigned port
        /// </summary>
        /// <returns><c>True</c> if user has no permission after function call; otherwise, <c>False</c>.</returns>
        public bool DeletePermission()
        {
            // With no reservation present there is nothing to delete, so this returns true without
            // starting netsh.
            if (!CheckPermission())
                return true;

            ProcessStartInfo psi = new ProcessStartInfo(
                    "netsh",
                    String.Format("http delete urlacl url=http://+:{0}/", config.Port)
               );

            psi.UseShellExecute = true;
            psi.CreateNoWindow = true;
            psi.WindowStyle = ProcessWindowStyle.Hidden;

            if (Environment.OSVersion.Version.Major >= 6)
                psi.Verb = "runas"; // Start process with elevation

            Process proc = Process.Start(psi);
            proc.WaitForExit();

            // Exit code 0 is the only success signal. Any other code is logged and reported as
            // false.
            if (proc.ExitCode == 0)
            {
                CoreTrace.Info(100306, Properties.Resources.PermissionManager_PermissionDeleted);
                return true;
            }
            else
            {
                CoreTrace.Warning(100307, Properties.Resources.PermissionManager_FailedDeletingPermission, proc.ExitCode);
                return false;
            }
        }
    }
}
