using System;
using System.Collections.Generic;
using System.IO;
using SoltaNor.Persistence;
using SoltaNor.Properties;

namespace SoltaNor.Core
{
#pragma warning disable 1591	// no missing comment warning
	public class DefaultConfiguration : IConfiguration, IStorable
	{
		// names of the properties.
		private const string HELP = "Configuration_Help";
		private const string WORKSPACE_NODE_LIBRARY = "Configuration_WorkspaceNodeLibrary";
		private const string PROJECTS = "Configuration_Projects";
		private const string WORKSPACE_MODULE_LIBRARY = "Configuration_WorkspaceModuleLibrary";
		private const string WORKSPACE_TEMPLATE_LIBRARY = "Configuration_WorkspaceTemplateLibrary";


		// variable paths ( the ones that can be fixed at runtime)
		private readonly string systemPath;
		/// <summary>
		/// Null once creating the workspace folder fails; HasWorkspace then reports false.
		/// </summary>
		private string workspacePath; // could be set to null if there is a failure when creating this directory

		// system-depending paths, are not changeable at runtime
		// settingsPath could be null when no workspace is present
		private string settingsPath;
		private string systemNodeLibraryPath;
		private readonly string systemModuleLibraryPath;
		private readonly string systemTemplateLibraryPath;
		private string scriptsPath; // could be set to null if there is a failure when validating this directory

		// workspace-depending paths, are changeable at runtime
		private readonly string defaultHelpPath;
		private string helpPath; 		// could be set to null if there is a failure when validating this directory
		private readonly string defaultWorkspaceNodeLibraryPath;
		private string workspaceNodeLibraryPath; 		// could be set to null if there is a failure when creating this directory
		private readonly string defaultProjectsPath;
		private string projectsPath; 					// could be set to null if there is a failure when creating this directory
		private readonly string defaultWorkspaceModuleLibraryPath;
		private string workspaceModuleLibraryPath;     // could be set to null if there is a failure when creating this directory
		private readonly string defaultWorkspaceTemplateLibraryPath;
		private string workspaceTemplateLibraryPath;     // could be set to null if there is a failure when creating this directory

		public DefaultConfiguration(string systemPath, string workspacePath)
		{
			this.systemPath = systemPath;
			this.workspacePath = workspacePath;

			systemNodeLibraryPath = Path.Combine(systemPath, "nodelibs");
			systemModuleLibraryPath = Path.Combine(systemPath, "modules");
			systemTemplateLibraryPath = Path.Combine(systemPath, "templates");
			this.scriptsPath = Path.Combine(systemPath, "scripts");
			this.helpPath = this.defaultHelpPath = Path.Combine(systemPath, "help");

			if(this.workspacePath!=null)
			{
				this.settingsPath = Path.Combine(workspacePath, "settings");
				this.workspaceNodeLibraryPath = this.defaultWorkspaceNodeLibraryPath = Path.Combine(workspacePath, "nodelibs");
				this.projectsPath = this.defaultProjectsPath = Path.Combine(workspacePath, "projects");
				this.workspaceModuleLibraryPath = this.defaultWorkspaceModuleLibraryPath = Path.Combine(workspacePath, "projects", "modules");
				this.workspaceTemplateLibraryPath = this.defaultWorkspaceTemplateLibraryPath = Path.Combine(workspacePath, "projects", "templates");
			}
			else
			{
				// Without a workspace the template path also stays null, as its default does.
				this.settingsPath = null;
				this.workspaceNodeLibraryPath = null;
				this.projectsPath = null;
				this.workspaceModuleLibraryPath = null;
			}
		}

		/// <summary>
		/// Null or empty falls back to the default, so a path cleared after a failed check still
		/// reads back as its default.
		/// </summary>
		private static string GetSaveProperty(string value, string defValue)
		{
			if (!string.IsNullOrEmpty(value)) return value;
			return defValue;
		}

		/// <summary>
		/// Checks fixed system folders and creates the workspace folder if missing; only a missing
		/// system folder is fatal.
		/// </summary>
		public void CheckFixConfiguration()
		{
			DirectoryInfo dir;

			// checking if the system basedir exists - there is no way that this could be fixed at runtime
			dir = Dir(systemPath);
			if (dir != null && !dir.Exists)
			{
				throw new FileNotFoundException(Resources.Configuration_SystemPathNotFound, systemPath);
			}
			
			// validating the scripts directory - if not existent, that path for scripts will be removed
			dir = Dir(scriptsPath);
			if(dir == null || !dir.Exists)
			{
				CoreTrace.Error(204, Resources.Configuration_ScriptsPathNotFound, scriptsPath);
				scriptsPath = null;
			}

			// validating the system node library directory - if not existent, the node library path will be removed
			dir = Dir(systemNodeLibraryPath);
			if (dir == null || !dir.Exists)
			{
				CoreTrace.Error(206, Resources.Configuration_SysNodeLibPathNotFound, systemNodeLibraryPath);
				systemNodeLibraryPath = null;
			}

			// validating the system module library directory - a missing directory is only reported
			dir = Dir(systemModuleLibraryPath);
			if (dir == null || !dir.Exists)
			{
				CoreTrace.Error(218, Resources.Configuration_SystemModuleLibraryNotFound, systemModuleLibraryPath);
			}

			// validating the system template library directory - a missing directory is only reported
			dir = Dir(systemTemplateLibraryPath);
			if (dir == null || !dir.Exists)
			{
				CoreTrace.Error(219, Resources.Configuration_SystemTemplateLibraryNotFound, systemTemplateLibraryPath);
			}

			if(HasWorkspace)
			{
				// validating, if a workspace was configuring -> trying to create it, if not existing
				dir = Dir(workspacePath);
				if(dir!=null && !dir.Exists)
				{
					try
					{
						dir.Create();
						CoreTrace.Info(131, Resources.Configuration_WorkspaceDirCreated, dir.FullName);
					}
					catch(Exception e)
					{
						CoreTrace.Error(202, Resources.Configuration_WorkspaceDirCreationFailed, dir.FullName, e);
						workspacePath = null;
					}
				}
			}
			else
			{
				CoreTrace.Info(132, Resources.Configuration_StartingWithoutWorkspace, Resources.Configuration_StartingWithoutWorspaceMeaning);
			}
		}

		/// <summary>
		/// Run after restoring settings, since these paths can come from the stored values.
		/// </summary>
		public void CheckVariableConfiguration()
		{
			// validating the help directory - if not existent, that path for help will be removed
			var dir = Dir(helpPath);
			if (dir == null || !dir.Exists)
			{
				CoreTrace.Error(205, Resources.Configuration_HelpPathNotFound, helpPath);
				helpPath = null;
			}

			if(HasWorkspace)
			{
				// validating the workspace settings directory - if not existent, the settings path will be removed
				dir = Dir(settingsPath);
				// A path that cannot form a DirectoryInfo is skipped here rather than cleared.
				if (dir != null && !dir.Exists)
				{
					try
					{
						dir.Create();
					}
					catch (Exception e)
					{
						CoreTrace.Error(207, Resources.Configuration_SettingsPathCreationFailed, dir.FullName, e);
						settingsPath = null;
					}
				}


				// validating the workspace node directory - if not existent, the key will be removed
				dir = Dir(workspaceNodeLibraryPath);
				if(dir!=null && !dir.Exists)
				{
					try
					{
						dir.Create();
					} catch(Exception e)
					{
						CoreTrace.Error(208, Resources.Configuration_WorkspaceNodeLibPathCreationFailed, dir.FullName, e);
						workspaceNodeLibraryPath = null;
					}
				}
				// validating the project directory - if not existent, the key will be removed
				dir = Dir(projectsPath);
				if (dir != null && !dir.Exists)
				{
					try
					{
						dir.Create();
					}
					catch (Exception e)
					{
						CoreTrace.Error(209, Resources.Configuration_ProjektPathCreationFailed, dir.FullName, e);
						projectsPath = null;
					}
				}
				// validating the module directory - if not existent, the key will be removed
				dir = Dir(workspaceModuleLibraryPath);
				if (dir != null && !dir.Exists)
				{
					try
					{
						dir.Create();
					}
					catch (Exception e)
					{
						CoreTrace.Error(210, Resources.Configuration_WorkspaceModuleLibraryPathCreationFailed, dir.FullName, e);
						workspaceModuleLibraryPath = null;
					}
				}

				// validating the template directory - if not existent, the key will be removed
				dir = Dir(workspaceTemplateLibraryPath);
				if (dir != null && !dir.Exists)
				{
					try
					{
						dir.Create();
					}
					catch (Exception e)
					{
						CoreTrace.Error(210, Resources.Configuration_WorkspaceTemplateLibraryPathCreationFailed, dir.FullName, e);
						workspaceTemplateLibraryPath = null;
					}
				}
			}
		}


		/// <summary>
		/// Returns null instead of throwing for a null or malformed path, after logging a warning.
		/// </summary>
		public static DirectoryInfo Dir(string path)
		{
			try
			{
				return new DirectoryInfo(path);
			}
			catch (Exception e)
			{
				CoreTrace.Warning(101, Resources.Runtime_InvalidPath, e);
				return null;
			}
		}

		#region properties	
		public bool HasWorkspace
		{
			get
			{
				return !(workspacePath==null);
			}
		}

		public string SystemPath
		{
			get { return systemPath; }
		}
		public string WorkspacePath
		{
			get { return workspacePath; }
		}
		public string SettingsPath
		{
			get { return settingsPath; }
		}
		public string SystemNodeLibraryPath
		{
			get { return systemNodeLibraryPath; }
		}
		public string SystemModuleLibraryPath
		{
			get { return systemModuleLibraryPath; }
		}
		public string SystemTemplateLibraryPath
		{
			get { return systemTemplateLibraryPath; }
		}
		public string ScriptsPath
		{
			get { return scriptsPath; }
		}
		public string HelpPath
		{
			get { return GetSaveProperty(helpPath, defaultHelpPath); }
			set { helpPath = value; }
		}
		public string WorkspaceNodeLibraryPath
		{
			get { return GetSaveProperty(workspaceNodeLibraryPath, defaultWorkspaceNodeLibraryPath); }
			set { workspaceNodeLibraryPath = value; }
		}
		public string ProjectsPath
		{
			get { return GetSaveProperty(projectsPath, defaultProjectsPath); }
			set { projectsPath = value; }
		}
		public string WorkspaceModuleLibraryPath
		{
			get { return GetSaveProperty(workspaceModuleLibraryPath, defaultWorkspaceModuleLibraryPath); }
			set { workspaceModuleLibraryPath = value; }
		}
		public string WorkspaceTemplateLibraryPath
		{
			get { return GetSaveProperty(workspaceTemplateLibraryPath, defaultWorkspaceTemplateLibraryPath); }
			set { workspaceTemplateLibraryPath = value; }
		}

		#endregion

		#region Load/Save

		/// <summary>
		/// Only values differing from their defaults are stored, so default paths follow the
		/// current system and workspace folders.
		/// </summary>
		public void OnStore(IPropertyWriter pw)
		{
			if(!Equals(workspaceNodeLibraryPath, defaultWorkspaceNodeLibraryPath)) 
				pw.WriteProperty(WORKSPACE_NODE_LIBRARY, workspaceNodeLibraryPath);
			if (!Equals(helpPath, defaultHelpPath)) 
				pw.WriteProperty(HELP, helpPath);
			if (!Equals(projectsPath, defaultProjectsPath)) 
				pw.WriteProperty(PROJECTS, projectsPath);
			if (!Equals(workspaceModuleLibraryPath, defaultWorkspaceModuleLibraryPath)) 
				pw.WriteProperty(WORKSPACE_MODULE_LIBRARY, workspaceModuleLibraryPath);
			if (!Equals(workspaceTemplateLibraryPath, defaultWorkspaceTemplateLibraryPath)) 
				pw.WriteProperty(WORKSPACE_TEMPLATE_LIBRARY, workspaceTemplateLibraryPath);
		}

		public void OnRestore(IPropertyReader pr)
		{
			workspaceNodeLibraryPath = pr.ReadPropertyAsString(WORKSPACE_NODE_LIBRARY, defaultWorkspaceNodeLibraryPath);
			helpPath = pr.ReadPropertyAsString(HELP, defaultHelpPath);
			projectsPath = pr.ReadPropertyAsString(PROJECTS, defaultProjectsPath);
			workspaceModuleLibraryPath = pr.ReadPropertyAsString(WORKSPACE_MODULE_LIBRARY, defaultWorkspaceModuleLibraryPath);
			workspaceTemplateLibraryPath = pr.ReadPropertyAsString(WORKSPACE_TEMPLATE_LIBRARY, defaultWorkspaceTemplateLibraryPath);
		}
		#endregion

		/// <summary>
		/// Splits the raw command line on spaces, treating text inside single or double quotes as
		/// one argument; a quote preceded by a backslash does not close it.
		/// </summary>
		public static string[] GetCommandLineArguments()
		{
			string cmdLine = Environment.CommandLine;
			var cmdList = new List<string>();

			int b = -1;
			char preCh = '\0';
			bool escape = false;
			char escapeChar = '\0';

			for(int i=0; i<cmdLine.Length; i++)
			{
				if (escape)
				{
					if (cmdLine[i] == escapeChar && preCh != '\\')
					{
						// The argument excludes both quotes, e.g. 'a b' gives a b.
						cmdList.Add(cmdLine.Substring(b + 1, i - b - 1));
						b = -1;
						escape = false;
					}
				}
				else if(cmdLine[i]=='\'' || cmdLine[i]=='\"')
				{
					b = i;
					escapeChar = cmdLine[i];
					escape = true;
				}
				else if(cmdLine[i]==' ' && preCh!=' ' && preCh!='\'' && preCh!='\"')
				{
					cmdList.Add(cmdLine.Substring(b, i-b));
					b = -1;
				}
				else if(cmdLine[i]!=' ')
				{
					if(preCh==' ' || preCh=='\0' || b==-1) b=i;
				}
				preCh = cmdLine[i];
			}

			// Adds a trailing unquoted word, or an unclosed quoted one without its opening quote;
			// a lone quote at the very end is dropped.
			if(b!=-1 && (b<cmdLine.Length-1 || !escape))
			{
				if(escape) b++;
				cmdList.Add(cmdLine.Substring(b, cmdLine.Length-b));
			}

			// The first entry is the program itself and is removed.
			if(cmdList.Count>0) cmdList.RemoveAt(0);
			return cmdList.ToArray();
		}
	}
#pragma warning restore 1591	// no missing comment warning
}
