/*
 * Exposes a RemoteConfiguration object's port, host name, admin credentials and diagnostics
 * settings as wrapper properties, grouped by DNCategory into interface and security sections. Each
 * getter and setter passes straight through to the config given to the constructor, so edits made
 * through the wrapper reach that object at once. GetControl builds an editing control over the
 * same config.
 */
using SoltaNor.Ext.Remoting;
using System.Windows.Forms;

namespace SoltaNor.WinApp.PropertyWrapper
{
    class RemoteConfigurationWrapper : AbstractWrapper, ICustomUIProvider
    {
        /// <summary>
        /// The same reference is handed to the PermissionManager created in GetControl, so the
        /// property view and that control work on one configuration.
        /// </summary>
        private readonly RemoteConfiguration config;
        public RemoteConfigurationWrapper(RemoteConfiguration config)
        {
            this.config = config;
        }

        /// <summary>
        /// Each call creates a new control and a new PermissionManager.
        /// </summary>
        public System.Windows.Forms.Control GetControl(GUICore core)
        {
            return new RemoteConfigurationUI(new PermissionManager(config));
        }

        /// <summary>
        /// None of these properties carries DNSortIndexAttribute, so all of them sort at index 0 in
        /// AbstractWrapper.GetProperties.
        /// </summary>
        [DNCategory(DNCategoryTyp.Interface)]
        public int Port
        {
            get 
            {
                return config.Port;
            }
            set
            {
                config.Port = value;
            }
        }

        [DNCategory(DNCategoryTyp.Interface)]
        public string HostName
        {
            get
            {
                return config.HostName;
            }
            set
            {
                config.HostName = value;
            }
        }

        [DNCategory(DNCategoryTyp.Security)]
        public string AdminName
        {
            get
            {
                return config.AdminName;
            }
            set
            {
                config.AdminName = value;
            }
        }

        [DNCategory(DNCategoryTyp.Security)]
        public string AdminPassword
        {
            get
            {
                return config.AdminPassword;
            }
            set
            {
                config.AdminPassword = value;
            }
        }

        [DNCategory(DNCategoryTyp.Security)]
        public bool IsDiagnosticsActive
        {
            get
            {
                return config.IsDiagnosticsActive;
            }
            set
            {
                config.IsDiagnosticsActive = value;
            }
        }

        [DNCategory(DNCategoryTyp.Security)]
        public string DiagnosticsPassword
        {
            get
            {
                return config.DiagnosticsPassword;
            }
            set
            {
                config.DiagnosticsPassword = value;
            }
        }
    }
}
