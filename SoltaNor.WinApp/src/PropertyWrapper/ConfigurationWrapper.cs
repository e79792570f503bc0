/*
 * Presents the application's configuration paths as grid properties. Each getter reads straight
 * from the wrapped IConfiguration, and each setter writes straight back, with no copy or
 * validation in between. The four System paths in the Global category have only getters. Of the
 * User-category paths, WorkspacePath and SettingsPath are read-only, while the workspace library,
 * project and help paths can be changed.
 */
using SoltaNor.Core;
namespace SoltaNor.WinApp.PropertyWrapper
{
    class ConfigurationWrapper : AbstractWrapper
    {
        /// <summary>
        /// Every property reads and writes this object directly, so an edit in the grid changes the
        /// live configuration.
        /// </summary>
        private readonly IConfiguration config;

        public ConfigurationWrapper(IConfiguration config)
        {
            this.config = config;
        }

        /// <summary>
        /// The category text comes from the DNCategory_Global resource through DNCategoryAttribute.
        /// </summary>
        [DNCategory(DNCategoryTyp.Global)]
        public string SystemPath
        {
            get { return config.SystemPath; }
        }

        /// <summary>
        /// Read-only even though it sits in the User category, because it has no setter.
        /// </summary>
        [DNCategory(DNCategoryTyp.User)]
        public string WorkspacePath
        {
            get { return config.WorkspacePath; }
        }        

        [DNCategory(DNCategoryTyp.User)]
        public string SettingsPath
        {
            get { return config.SettingsPath; }
        }

        [DNCategory(DNCategoryTyp.Global)]
        public string SystemNodeLibraryPath
        {
            get { return config.SystemNodeLibraryPath; }
        }

        [DNCategory(DNCategoryTyp.Global)]
        public string SystemModuleLibraryPath
        {
            get { return config.SystemModuleLibraryPath; }
        }

        [DNCategory(DNCategoryTyp.Global)]
        public string SystemTemplateLibraryPath
        {
            get { return config.SystemTemplateLibraryPath; }
        }

        [DNCategory(DNCategoryTyp.User)]
        public string WorkspaceNodeLibraryPath
        {
            get { return config.WorkspaceNodeLibraryPath; }
            set { config.WorkspaceNodeLibraryPath = value; }
        }

        /// <summary>
        /// The grid name ProjectPath maps to the configuration member ProjectsPath.
        /// </summary>
        [DNCategory(DNCategoryTyp.User)]
        public string ProjectPath
        {
            get { return config.ProjectsPath; }
            set { config.ProjectsPath = value; }
        }

        [DNCategory(DNCategoryTyp.User)]
        public string WorkspaceModuleLibraryPath
        {
            get { return config.WorkspaceModuleLibraryPath; }
            set { config.WorkspaceModuleLibraryPath = value; }
        }

        [DNCategory(DNCategoryTyp.User)]
        public string WorkspaceTemplateLibraryPath
        {
            get { return config.WorkspaceTemplateLibraryPath; }
            set { config.WorkspaceTemplateLibraryPath = value; }
        }

        [DNCategory(DNCategoryTyp.User)]
        public string HelpPath
        {
            get { return config.HelpPath; }
            set { config.HelpPath = value; }
        }

    }
}
