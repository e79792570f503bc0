/*
 * PowerShell navigation and content provider that exposes a fixed list of IConfiguration property
 * names as the items of a one-level drive. New-PSDrive must supply a Configuration dynamic
 * parameter, and NewDrive stores it in a ConfigurationDriveInfo; every later operation reads it
 * back through the current PSDriveInfo. Each path is parsed with ShellPath, and the first part of
 * the provider path picks an entry name, which is wrapped in a ConfigurationEntry that reads or
 * writes the matching property. Item commands go through GetItem and SetItem, while content
 * commands go through the nested ConfigurationReader and ConfigurationWriter. Copy, move, rename,
 * new, remove and clear-item throw NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Management.Automation;
using System.Management.Automation.Provider;
using SoltaNor.Core;
using SoltaNor.Ext.Shell.Properties;

namespace SoltaNor.Ext.Shell.Providers
{
    /// <summary>
    /// This name must match the one registered in DNRunspaceConfiguration and the literal that
    /// IsValidPath compares against.
    /// </summary>
    [CmdletProvider("DNConfiguration", ProviderCapabilities.None)]
    public class ConfigurationProvider : NavigationCmdletProvider, IContentCmdletProvider
    {

        /// <summary>
        /// Separator used when joining and splitting paths; MakePath uses only its first character.
        /// </summary>
        private const string PATH_SEPARATOR = @"\";

        /// <summary>
        /// Entry names exposed as drive items, in listing order. Each name must be a public
        /// property of the drive's configuration object, or ConfigurationEntry throws on access.
        /// Contains compares case-sensitively, so a path must match this casing exactly.
        /// </summary>
        private static readonly List<String> entryNames;

        static ConfigurationProvider()
        {
            entryNames = new List<string>();
            entryNames.AddRange(new string[]
                {
                    "SystemPath",
                    "WorkspacePath",
                    "SettingsPath",
                    "XmlSchemaPath",
                    "SystemNodeLibraryPath",
                    "SystemModuleLibraryPath",
                    "SystemTemplateLibraryPath",
                    "HelpPath",
                    "WorkspaceModuleLibraryPath",
                    "WorkspaceTemplateLibraryPath",
                    "ProjectsPath",
                    "ScriptsPath",
                    "HasWorkspace"
                });
        }

        /// <summary>
        /// Returned from Start so that ProvInfo can cast ProviderInfo to it; it adds no state.
        /// </summary>
        internal class ConfigurationProviderInfo : ProviderInfo
        {

            public ConfigurationProviderInfo(ProviderInfo providerInfo)
                : base(providerInfo)
            {
            }

        }

        /// <summary>
        /// Drive type that carries the IConfiguration object every item and content operation acts
        /// on.
        /// </summary>
        internal class ConfigurationDriveInfo : PSDriveInfo
        {
            public IConfiguration Configuration { get; private set; }

            public ConfigurationDriveInfo(PSDriveInfo driveInfo, IConfiguration configuration)
                : base(driveInfo)
            {
                Configuration = configuration;
            }
        }

        /// <summary>
        /// Dynamic-parameter object for New-PSDrive. PowerShell binds the mandatory Configuration
        /// argument onto it before NewDrive runs and exposes it through DynamicParameters.
        /// </summary>
        internal class NewDriveParameters
        {
            [Parameter(Mandatory = true)]
            public IConfiguration Configuration { get; set; }
        }

        private ConfigurationProviderInfo ProvInfo
        {
            get { return (ConfigurationProviderInfo)ProviderInfo; }
        }

        /// <summary>
        /// Works only while the current drive was created by NewDrive, because the cast requires
        /// ConfigurationDriveInfo.
        /// </summary>
        private ConfigurationDriveInfo ConfDrive
        {
            get { return (ConfigurationDriveInfo) PSDriveInfo; }
        }

        private IConfiguration Cfg
        {
            get { return ConfDrive.Configuration; }
        }

        protected override ProviderInfo Start(ProviderInfo providerInfo)
        {
            ConfigurationProviderInfo info =
                new ConfigurationProviderInfo(providerInfo);
            return info;
        }


        protected override object NewDriveDynamicParameters()
        {
            return new NewDriveParameters();
        }

        /// <summary>
        /// The checks run in order: drive, dynamic parameters, Configuration argument, root. The
        /// first one that fails writes a non-terminating error and returns null, so only one
        /// failure is reported.
        /// </summary>
        protected override PSDriveInfo NewDrive(PSDriveInfo drive)
        {
            if (drive == null)
            {
                WriteError(new ErrorRecord(
                    new ArgumentNullException("drive"),
                    "NullDrive",
                    ErrorCategory.InvalidArgument,
                    null));

                return null;
            }

            NewDriveParameters p = DynamicParameters as NewDriveParameters;

            if (p == null)
            {
                WriteError(new ErrorRecord(
                    new InvalidOperationException(Resources.Provider_NoDynamicParameters),
                    "NoDynamicParameters",
                    ErrorCategory.InvalidOperation,
                    null));
                return null;
            }
            if (p.Configuration == null)
            {
                WriteError(new ErrorRecord(
                               new NullReferenceException(Resources.Provider_NoConfiguration),
                               "NoConfiguration",
                               ErrorCategory.InvalidArgument,
                               null));
                return null;
            }

            if (String.IsNullOrEmpty(drive.Root))
            {
                WriteError(new ErrorRecord(
                               new NullReferenceException(Resources.Provider_NoRoot),
                               "NoRoot",
                               ErrorCategory.InvalidArgument,
                               null));
                return null;
            }

            // Create a new drive object and return it to the caller
            return new ConfigurationDriveInfo(drive, p.Configuration);
        }

        /// <summary>
        /// Returning the drive unchanged lets the removal go ahead; nothing is released.
        /// </summary>
        protected override PSDriveInfo RemoveDrive(PSDriveInfo drive)
        {
            return drive;
        }


        /// <summary>
        /// A path is accepted only if ShellPath validates it and any drive or provider prefix names
        /// this drive and this provider. Both names are compared case-sensitively with Equals, so a
        /// path qualified with another drive's name returns false.
        /// </summary>
        protected override bool IsValidPath(string path)
        {
            if (path == null) return false;
            ShellPath p = new ShellPath(path);
            return p.IsValid(true, false, 1) && (!p.IsDriveQualified || p.Drive.Equals(PSDriveInfo.Name))
                   && (!p.IsProviderQualified || p.Provider.Equals("DNConfiguration"));
        }


        /// <summary>
        /// The root, which has an empty provider path, always exists. For any other path, only the
        /// first part is checked against entryNames.
        /// </summary>
        protected override bool ItemExists(string path)
        {
            ShellPath p = new ShellPath(path);
            return p.ProviderPath == "" || entryNames.Contains(p.ProviderPathParts[0]);
        }


        /// <summary>
        /// A drive-qualified path with nothing after the drive writes the drive itself as a
        /// container. A known entry name writes a new ConfigurationEntry. An unknown name writes
        /// nothing and raises no error.
        /// </summary>
        protected override void GetItem(string path)
        {
            ShellPath p = new ShellPath(path);
            if (p.IsDriveQualified && p.Path == "")
            {
                WriteItemObject(PSDriveInfo, path, true);
                return;
            }

            String entryName = p.ProviderPathParts[0];
            if (entryNames.Contains(entryName))
            {
                WriteItemObject(new ConfigurationEntry(Cfg, entryName), path, false);
            }
        }

        protected override void ClearItem(string path)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// When value is itself a ConfigurationEntry, its current Value is assigned instead, so
        /// passing an item from GetItem sets the underlying value, not the wrapper. No conversion
        /// happens here, so a value of the wrong type makes the reflection setter throw. Unknown
        /// names are ignored. A read-only entry gets a non-terminating ReadOnlyEntry error whose
        /// target is the entry's current value.
        /// </summary>
        protected override void SetItem(string path, object value)
        {
            ShellPath p = new ShellPath(path);
            if (p.IsDriveQualified && p.Path == "")
            {
                throw new NotSupportedException();
            }

            String entryName = p.ProviderPathParts[0];
            if (entryNames.Contains(entryName))
            {
                ConfigurationEntry entry = new ConfigurationEntry(Cfg, entryName);
                if (entry.IsWriteable)
                {
                    if (value is ConfigurationEntry)
                    {
                        value = ((ConfigurationEntry)value).Value;
                    }
                    entry.Value = value;
                }
                else
                {
                    WriteError(new ErrorRecord(
                                   new NotSupportedException(Resources.ConfigurationProvider_ReadOnlyEntry),
                                   "ReadOnlyEntry",
                                   ErrorCategory.InvalidOperation,
                                   entry.Value));
                }
            }
        }

        /// <summary>
        /// Entries are listed only at the root; any non-empty provider path yields nothing, and
        /// recurse is ignored because the tree has one level. Child paths come from MakePath, so
        /// path cfg:\ and entry HelpPath give cfg:\HelpPath.
        /// </summary>
        protected override void GetChildItems(string path, bool recurse)
        {
            ShellPath p = new ShellPath(path);
            if (p.ProviderPath != "") return;

            foreach (String entryName in entryNames)
            {
                WriteItemObject(new ConfigurationEntry(Cfg, entryName), MakePath(path, entryName), false);
            }
        }

        /// <summary>
        /// Unlike GetChildItems, each path here is the drive name, a colon and the entry name with
        /// no separator. The written item is the name string itself.
        /// </summary>
        protected override void GetChildNames(string path, ReturnContainers returnContainers)
        {
            ShellPath p = new ShellPath(path);
            if (p.ProviderPath != "") return;

            foreach (String entryName in entryNames)
            {
                WriteItemObject(entryName, PSDriveInfo.Name + ":" + entryName, false);
            }
        }

        protected override void CopyItem(string path, string copyPath, bool recurse)
        {
            throw new NotSupportedException();
        }


        protected override void InvokeDefaultAction(string path)
        {
            throw new NotSupportedException();
        }


        protected override void RenameItem(string path, string newName)
        {
            throw new NotSupportedException();
        }


        /// <summary>
        /// Only the root is a container; every entry is a leaf.
        /// </summary>
        protected override bool IsItemContainer(string path)
        {
            ShellPath p = new ShellPath(path);
            return p.ProviderPath == "";
        }


        /// <summary>
        /// Takes the part at index Level - 1, so Level 1 gives ProviderPathParts[0]. A Level of
        /// zero or less gives an empty name.
        /// </summary>
        protected override string GetChildName(string path)
        {
            ShellPath p = new ShellPath(path);
            if (p.Level <= 0) return "";
            return p.ProviderPathParts[p.Level - 1];
        }


        /// <summary>
        /// The root's parent is the given root, or, when root is null, the drive name followed by a
        /// colon and a backslash, such as cfg:\. Any other path is rebuilt from root with one level
        /// fewer, clamped at zero.
        /// </summary>
        protected override string GetParentPath(string path, string root)
        {
            ShellPath p = new ShellPath(path);
            if (p.ProviderPath == "") return root ?? PSDriveInfo.Name + ":" + PATH_SEPARATOR;
            return p.BuildPath(root, Math.Max(0, p.Level - 1));
        }

        /// <summary>
        /// Joins with exactly one backslash by trimming separators from the inner ends. For
        /// example, parent cfg:\ and child \x give cfg:\x, and an empty child still yields cfg:\
        /// with its trailing backslash.
        /// </summary>
        protected override String MakePath(String parent, String child)
        {
            child = child.TrimStart(PATH_SEPARATOR[0]);
            parent = parent.TrimEnd(PATH_SEPARATOR[0]);
            return parent + PATH_SEPARATOR[0] + child;
        }


        protected override void MoveItem(
            string path,
            string destination)
        {
            throw new NotSupportedException();
        }


        protected override void NewItem(
            string path,
            string itemTypeName,
            object newItemValue)
        {
            throw new NotSupportedException();
        }


        protected override void RemoveItem(string path, bool recurse)
        {
            throw new NotSupportedException();
        }


        protected override string NormalizeRelativePath(
            string path,
            string basePath)
        {
            return base.NormalizeRelativePath(path, basePath);
        }

        /// <summary>
        /// Throws NotSupportedException for the drive root and ArgumentException for an unknown
        /// entry name, whereas GetItem silently ignores unknown names. Each call gets a new reader
        /// over a new ConfigurationEntry.
        /// </summary>
        public IContentReader GetContentReader(string path)
        {
            ShellPath p = new ShellPath(path);
            if (p.IsDriveQualified && p.Path == "")
            {
                throw new NotSupportedException();
            }

            String entryName = p.ProviderPathParts[0];
            if (!entryNames.Contains(entryName))
            {
                throw new ArgumentException();
            }
            return new ConfigurationReader(new ConfigurationEntry(Cfg, entryName));
        }

        public object GetContentReaderDynamicParameters(string path)
        {
            return null;
        }

        /// <summary>
        /// Uses the same path rules as GetContentReader. Whether the entry can be written is
        /// checked only when Write is called.
        /// </summary>
        public IContentWriter GetContentWriter(string path)
        {
            ShellPath p = new ShellPath(path);
            if (p.IsDriveQualified && p.Path == "")
            {
                throw new NotSupportedException();
            }

            String entryName = p.ProviderPathParts[0];
            if (!entryNames.Contains(entryName))
            {
                throw new ArgumentException();
            }
            return new ConfigurationWriter(new ConfigurationEntry(Cfg, entryName));
        }

        public object GetContentWriterDynamicParameters(string path)
        {
            return null;
        }

        /// <summary>
        /// Does nothing, so Clear-Content leaves every entry's value unchanged.
        /// </summary>
        public void ClearContent(string path)
        {
        }

        public object ClearContentDynamicParameters(string path)
        {
            return null;
        }


        /// <summary>
        /// Yields the entry's value once as a single-item block, then returns null to signal the
        /// end of the content. notRead records whether that one item is still pending, and Seek
        /// moves this one-bit position.
        /// </summary>
        internal class ConfigurationReader : IContentReader, IDisposable
        {
            private Boolean disposed;
            private readonly ConfigurationEntry entry;
            private Boolean notRead;

            public ConfigurationReader(ConfigurationEntry entry)
            {
                this.entry = entry;
                notRead = true;
            }

            #region IDisposable Members

            public void Dispose()
            {
                if (disposed) return;
                disposed = true;
                GC.SuppressFinalize(this);
            }

            #endregion

        #region IContentReader Members

            /// <summary>
            /// readCount is ignored. The first call returns the value wrapped in a PSObject, and
            /// every later call returns null until Seek rewinds. The value is read when Read is
            /// called, not when the reader was created.
            /// </summary>
            public IList Read(long readCount)
            {
                if (disposed)
                {
                    throw new ObjectDisposedException(GetType().Name);
                }
                if (!notRead) return null;
                notRead = false;
                return new ArrayList { new PSObject(entry.Value) };
            }

            /// <summary>
            /// Only three moves are allowed: Begin with offset 0 rewinds, Current +1 skips the
            /// pending item, and Current -1 steps back after it was read. Anything else, such as
            /// End or Current +1 after reading, throws ArgumentException.
            /// </summary>
            public void Seek(long offset, SeekOrigin origin)
            {
                if (disposed)
                {
                    throw new ObjectDisposedException(GetType().Name);
                }
                if (origin == SeekOrigin.Begin && offset == 0)
                {
                    notRead = true;
                    return;
                }
                if (origin == SeekOrigin.Current)
                {
                    if (notRead && offset == 1)
                    {
                        notRead = false;
                        return;
                    }
                    
                    if (!notRead && offset == -1)
                    {
                        notRead = true;
                        return;
                    }
                }
                throw new ArgumentException();
            }

            /// <summary>
            /// A second Close throws ObjectDisposedException, while Dispose may be called any
            /// number of times.
            /// </summary>
            public void Close()
            {
                if (disposed)
                {
                    throw new ObjectDisposedException(GetType().Name);
                }

                Dispose();
            }

            #endregion
        }

        /// <summary>
        /// Holds one entry for the writer's whole lifetime, so each Write call overwrites the same
        /// property again.
        /// </summary>
        internal class ConfigurationWriter : IContentWriter, IDisposable
        {
            private Boolean disposed;
            private readonly ConfigurationEntry entry;

            public ConfigurationWriter(ConfigurationEntry entry)
            {
                this.entry = entry;
            }

            #region IDisposable Members

            public void Dispose()
            {
                if (disposed) return;
                disposed = true;
                GC.SuppressFinalize(this);
            }

            #endregion

            #region IContentWriter Members

            /// <summary>
            /// Schreibt den Inhalt aus einer gegebenen Liste von Objekten.
            /// </summary>
            /// <param name="content">
            /// Die in den Konfigurationsinhalt zu schreibenen Einträge.
            /// </param>
            /// <returns>
            /// Nur der letzte Eintrag wird als neuer Inhalt verwendet.
            /// Die Rückgabe ist daher in der Regel eine Liste mit nur einem Eintrag.
            /// </returns>
            public IList Write(IList content)
            {
                if (disposed)
                {
                    throw new ObjectDisposedException(GetType().Name);
                }
                // A read-only entry fails before the content is examined, even when the content is
                // empty.
                if (!entry.IsWriteable)
                {
                    throw new NotSupportedException();
                }
                if (content.Count <= 0)
                {
                    return new ArrayList();
                }
                Object val = content[content.Count - 1];
                // A PSObject is unwrapped so the property receives the underlying object; for
                // example, a PSObject wrapping a string sets the string.
                if (val is PSObject)
                {
                    entry.Value = ((PSObject) val).BaseObject;
                }
                else
                {
                    entry.Value = val;
                }
                // Returns the chosen element as it was passed in, still wrapped if it was a
                // PSObject.
                return new ArrayList{ val };
            }

            /// <summary>
            /// A single value has no positions, so every offset and origin is accepted and ignored.
            /// </summary>
            public void Seek(long offset, SeekOrigin origin)
            {
                if (disposed)
                {
                    throw new ObjectDisposedException(GetType().Name);
                }
            }

            public void Close()
            {
                if (disposed)
                {
                    throw new ObjectDisposedException(GetType().Name);
                }

                Dispose();
            }

            #endregion
        }
    }
}
