/*
 * Finds node classes in assemblies, keeps them in a registration list and creates instances of
 * them on request. RegisterAllAvailableNodes loads every DLL from the configured and given
 * directories and from explicitly named libraries. It records each library by simple name, runs an
 * optional per-library init method and registers every public concrete INode type it finds.
 * Directories seen along the way are pushed onto a probe-path stack. The AssemblyResolve handler
 * installed by the constructor walks that stack to load dependent and satellite assemblies from
 * outside the application directory. The registration list can be written to and read back from an
 * XML file, and a static ticket table hands out each custom factory once.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Schema;
using System.Globalization;
using SoltaNor.Persistence;
using SoltaNor.Properties;

namespace SoltaNor.Core
{

    /// <summary>
    /// Eine <i>NodeFactory</i> verwaltet eine Menge von Node-Klassen.
    /// Die Klassen können in Assemblies außerhalb des Anwendungsverzeichnisses liegen.
    /// Die Assemblies werden mittels eines AssemblyResolve-Handlers nachgeladen.
    /// Außerdem wird das Laden und Speichern der Registrierung mittels einer XML-Datei unterstützt.
    /// </summary>
    public class NodeFactory
    {
        #region Static Members

        /// <summary>
        /// Custom factories waiting to be picked up, keyed by the ticket RegisterCustomFactory
        /// returned; the table is static and so shared by all NodeFactory instances.
        /// </summary>
        private static readonly Dictionary<string, ICustomNodeFactory> customFactories =
            new Dictionary<string, ICustomNodeFactory>();

        /// <summary>
        /// Incremented before each ticket is built, so the first ticket carries the number 1, the
        /// second the number 2.
        /// </summary>
        private static int factoryTicketCounter;

        /// <summary>
        /// Stellt eine eigene Variante einer NodeFactory zur Verfügung,
        /// die dann vom Kern bei seinem Start verwendet wird.
        /// </summary>
        /// <param name="factory">Die zu benutzende <see cref="ICustomNodeFactory"/></param>
        /// <returns>Ein Ticket, dass aus Sicherheitsgründen bei Benutzung der Custom Factory angegeben werden muss.</returns>
        public static string RegisterCustomFactory(ICustomNodeFactory factory)
        {
            factoryTicketCounter++;
            // The number is zero-padded to five digits: the seventh registration yields
            // FactoryTicket_00007, and from 100000 on the number simply grows wider.
            string ticket = String.Format("FactoryTicket_{0:00000}", factoryTicketCounter);
            customFactories.Add(ticket, factory);
            return ticket;
        }

        /// <summary>
        /// Löst das zu einem gegebenen Ticket gehörende <see cref="ICustomNodeFactory"/>-Objekt auf und entfernt es aus der Registrierung.
        /// </summary>
        /// <param name="ticket">Ein Ticket, das zuvor über <see cref="RegisterCustomFactory"/> erzeugt wurde.</param>
        /// <returns>Das zum übergebenen Ticket gehörende <see cref="ICustomNodeFactory"/>-Objekt oder <c>null</c>, falls das Ticket ungültig ist.</returns>
        public static ICustomNodeFactory UseCustomFactory(string ticket)
        {
            // A ticket works once: the factory is removed when it is retrieved, so a second call
            // with the same ticket gets null, like a call with an unknown ticket.
            if (customFactories.ContainsKey(ticket))
            {
                ICustomNodeFactory factory = customFactories[ticket];
                customFactories.Remove(ticket);
                return factory;
            }
            else
            {
                return null;
            }
        }

        #endregion

        private readonly IRuntime runtime;
        /// <summary>
        /// Registered node types in registration order, each type at most once; NodeIDs,
        /// NodeTypeWrappers, the group queries and XmlRegistry.Write all walk it in this order.
        /// </summary>
        private readonly List<NodeTypeWrapper> list = new List<NodeTypeWrapper>();
        /// <summary>
        /// Loaded node libraries keyed by assembly simple name; the first assembly with a given
        /// name is kept and later ones are only reported as collisions.
        /// </summary>
        private readonly Dictionary<string, NodeLibraryInfo> assemblies = new Dictionary<string, NodeLibraryInfo>();
        /// <summary>
        /// Directories searched when the runtime cannot resolve an assembly itself. A stack is
        /// enumerated newest first, so the most recently added directory is probed first;
        /// AddAssemblyProbePath keeps the entries unique.
        /// </summary>
        private readonly Stack<string> assemblyProbePaths = new Stack<string>();

        public NodeFactory(IRuntime runtime)
        {
            // Each factory instance hooks its own resolver into the current application domain, so
            // its probe paths take part in every later failed assembly load in the process.
            this.runtime = runtime;
            // AssemblyResolver um aufgelöste Referenzen auf Assemblies zu bekommen.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(AppDomainAssemblyResolve);
        }

        /// <summary>
        /// Walks the probe paths twice: first for a plain dll or exe with the requested simple
        /// name, then, only for names ending in .resources, for culture subdirectories. Returning
        /// null lets the runtime report the load failure; a missing ordinary assembly is traced, a
        /// missing resource assembly is not.
        /// </summary>
        private Assembly AppDomainAssemblyResolve(object sender, ResolveEventArgs args)
        {
            AssemblyName an = new AssemblyName(args.Name);

            foreach (string probePath in assemblyProbePaths)
            {
                Assembly a = TryBindAssembly(probePath, an, true);
                if (a != null) return a;
            }

            if (an.Name.EndsWith(".resources"))
            {
                foreach (string probePath in assemblyProbePaths)
                {
                    Assembly a = TryBindSatelliteAssembly(probePath, an);
                    if (a != null) return a;
                }
            }
            else
            {
                CoreTrace.ErrorF(
                    133,
                    Resources.Nodefactory_AppDomainAssemblyResolve_Failed,
                    args.Name);
            }

            return null;
        }

        /// <summary>
        /// Looks for probePath/Name.dll, then probePath/Name.exe; with probePath libs/Foo and Name
        /// Bar that is libs/Foo/Bar.dll, then libs/Foo/Bar.exe. No further probe path is
        /// registered, and a found file that fails to load yields null like a missing one.
        /// </summary>
        private Assembly TryBindAssembly(string probePath, AssemblyName an, bool traceSuccess)
        {
            string path = Path.Combine(probePath, an.Name + ".dll");
            bool found = File.Exists(path);
            if (!found)
            {
                // Nachschauen ob das Assembly vielleicht auch eine EXE ist
                path = Path.Combine(probePath, an.Name + ".exe");
                found = File.Exists(path);
            }
            if (found)
            {
                Assembly a = LoadAssembly(path, false, traceSuccess);
                if (a != null)
                {
                    if (traceSuccess)
                    {
                        CoreTrace.Verbose(
                            134,
                            String.Format(
                                Resources.NodeFactory_AppDomainAssemblyResolve_Success,
                                an.FullName),
                            path);
                    }
                    return a;
                }
            }
            return null;
        }

        /// <summary>
        /// For a de-DE resource assembly it tries probePath/de-DE first, then probePath/de. The
        /// parent step is skipped when the parent is the invariant culture, as for a neutral
        /// culture such as de.
        /// </summary>
        private Assembly TryBindSatelliteAssembly(string probePath, AssemblyName an)
        {
            CultureInfo culture = an.CultureInfo;

            Assembly a = null;

            // Nachschauen ob es ein entsprechendes Satellitenassembly gibt
            a = TryBindAssembly(Path.Combine(probePath, culture.Name), an, false);
            if (a != null) return a;

            // Nachschauen ob es für die übergeordnete Kultur etwas gibt
            if (!Object.Equals(culture.Parent, CultureInfo.InvariantCulture))
            {
                a = TryBindAssembly(Path.Combine(probePath, culture.Parent.Name), an, false);
                if (a != null) return a;
            }

            return null;
        }

        /// <summary>
        /// Keyed by assembly simple name. Add throws on a duplicate name, so callers check
        /// ContainsKey or TryGetValue first.
        /// </summary>
        private NodeLibraryInfo AddNodeLibrary(Assembly assembly, NodeLibraryOrigin origin)
        {
            NodeLibraryInfo nodeLib = new NodeLibraryInfo(assembly, origin);
            assemblies.Add(nodeLib.Name, nodeLib);
            return nodeLib;
        }

        #region Node Query

        /// <summary>
        /// Gibt eine Liste der voll qualifizierten Typnamen
        /// aller registrierten Knoten (in registrierter Reihenfolge) zurück.
        /// </summary>
        public string[] NodeIDs
        {
            // Builds a new array on each call, so callers may keep or change it without touching
            // the registration.
            get
            {
                string[] ids = new string[list.Count];
                for (int i = 0; i < list.Count; i++)
                {
                    ids[i] = list[i].Type.FullName;
                }
                return ids;
            }
        }

        public NodeTypeWrapper[] NodeTypeWrappers
        {
            get
            {
                // Returns a copy, so registrations made while a caller walks the array do not
                // disturb that enumeration.
                return list.ToArray();
            }
        }

        public string[] GroupNames
        {
            get
            {
                // Collects distinct group names in order of first appearance, using a linear
                // Contains check per node; null groups are kept as they are, while NodeIDsByGroup
                // maps them to the default name.
                List<string> groups = new List<string>();
                foreach (NodeTypeWrapper w in list)
                {
                    if (!groups.Contains(w.Group)) groups.Add(w.Group);
                }

                string[] names = new String[groups.Count];
                groups.CopyTo(names);
                return names;
            }
        }

        /// <summary>
        /// Builds a new map from group name to node types on every call. A node whose group is null
        /// falls into the default group name, the same name NodeTypeWrapper gives nodes without a
        /// NodeInfoAttribute.
        /// </summary>
        public IDictionary<string, List<Type>> NodeIDsByGroup
        {
            get
            {
                Dictionary<string, List<Type>> clusters = new Dictionary<string, List<Type>>();
                string group;
                foreach (NodeTypeWrapper w in list)
                {
                    group = w.Group ?? Resources.NodeTypeWrapper_DefaultGroupName;
                    if (!clusters.ContainsKey(group))
                    {
                        clusters.Add(group, new List<Type>());
                    }
                    clusters[group].Add(w.Type);
                }
                foreach (KeyValuePair<string, List<Type>> cluster in clusters)
                {
                    // Within each group, types without a NodeInfoAttribute sort before those with
                    // one, and attributed types are ordered by the attribute's CompareTo; the
                    // attribute is looked up again for every comparison.
                    cluster.Value.Sort(
                        delegate(Type t1, Type t2)
                        {
                            NodeInfoAttribute a1 = NodeInfoAttribute.FromNode(t1);
                            NodeInfoAttribute a2 = NodeInfoAttribute.FromNode(t2);
                            if (a1 == null && a2 != null) { return -1; }
                            else if (a1 != null && a2 == null) { return 1; }
                            else if (a1 == null && a2 == null) { return 0; }
                            return a1.CompareTo(a2);
                        });
                }
                return clusters;
            }
        }


        #endregion

        #region Registring Nodes

        /// <summary>
        /// Duplicates are found by exact string comparison, so the same directory spelled
        /// differently is added twice; Push puts a new path at the front of the probing order.
        /// </summary>
        private void AddAssemblyProbePath(string path)
        {
            if (!assemblyProbePaths.Contains(path))
            {
                assemblyProbePaths.Push(path);
                CoreTrace.VerboseF(
                    Resources.NodeFactory_ProbingPathAdded,
                    path);
            }
        }

        /// <summary>
        /// Pairs a directory to scan with the origin recorded for each library found in it.
        /// </summary>
        private class NodeLibraryDirectoryInfo
        {
            public DirectoryInfo Directory { get; private set; }
            public NodeLibraryOrigin Origin { get; private set; }

            public NodeLibraryDirectoryInfo(DirectoryInfo dir, NodeLibraryOrigin origin)
            {
                this.Directory = dir;
                this.Origin = origin;
            }

            public override string ToString()
            {
                return this.Directory.FullName;
            }
        }

        /// <summary>
        /// Lädt alle gefundenen Knoten und registriert sie.
        /// Alle DLL-Dateien in den zu durchsuchenden Verzeichnissen
        /// werden als Knotenassemblies angesehen.
        /// </summary>
        /// <param name="addPaths">Zusätzliche Verzeichnisse, die nach Knotenbibliotheken durchsucht werden.</param>
        /// <param name="addLibs">Zusätzliche Knotenbibliotheken, die geladen werden.</param>
        /// <param name="sysLibs">Gibt an, ob das System-Verzeichnis für Knotenbibliotheken durchsucht werden soll.</param>
        /// <param name="userLibs">Gibt an, ob das Workspace-Verzeichnis für Knotenbibliotheken durchsucht werden soll.</param>
        public void RegisterAllAvailableNodes(
            string[] addPaths,
            string[] addLibs,
            bool sysLibs,
            bool userLibs)
        {
            // Must run only once per factory: the core assembly is added with Dictionary.Add, so a
            // second call throws ArgumentException on the duplicate name. Because the core
            // assembly comes first, a library with the same simple name is rejected as a
            // collision.
            CoreTrace.Verbose(102, Resources.NodeFactory_RegisterAllAvailableNodes_Start);
            Assembly coreAssembly = typeof(IRuntime).Assembly;
            this.AddNodeLibrary(coreAssembly, NodeLibraryOrigin.Core);

            // Liste der zu durchsuchenden Pfade erstellen;
            List<NodeLibraryDirectoryInfo> libPaths = new List<NodeLibraryDirectoryInfo>();
            // Directories are collected in the order system, workspace, additional. Since the
            // first library with a given simple name is kept, this order decides which copy wins a
            // collision. A missing directory is skipped silently; an invalid path is traced and
            // skipped.
            if (sysLibs && runtime.Configuration.SystemNodeLibraryPath != null)
            {
                try
                {
                    DirectoryInfo d = new DirectoryInfo(runtime.Configuration.SystemNodeLibraryPath);
                    if (d.Exists)
                    {
                        libPaths.Add(new NodeLibraryDirectoryInfo(d, NodeLibraryOrigin.System));
                    }
                }
                catch (Exception e)
                {
                    CoreTrace.Warning(
                        103,
                        Resources.NodeFactory_PathNotFound + '\n' +
                        '"' + runtime.Configuration.SystemNodeLibraryPath + '"', e);
                }
            }
            if (userLibs && runtime.Configuration.WorkspaceNodeLibraryPath != null)
            {
                try
                {
                    DirectoryInfo d = new DirectoryInfo(runtime.Configuration.WorkspaceNodeLibraryPath);
                    if (d.Exists)
                    {
                        libPaths.Add(new NodeLibraryDirectoryInfo(d, NodeLibraryOrigin.User));
                    }
                }
                catch (Exception e)
                {
                    CoreTrace.Warning(
                        103,
                        Resources.NodeFactory_PathNotFound + '\n' +
                        '"' + runtime.Configuration.WorkspaceNodeLibraryPath + '"',
                        e);
                }
            }
            // Unlike the configured paths, addPaths and addLibs are enumerated directly, so they
            // must not be null.
            foreach (string path in addPaths)
            {
                try
                {
                    DirectoryInfo d = new DirectoryInfo(path);
                    if (d.Exists)
                    {
                        libPaths.Add(new NodeLibraryDirectoryInfo(d, NodeLibraryOrigin.AdditionalDirectory));
                    }
                }
                catch (Exception e)
                {
                    CoreTrace.Warning(
                        103,
                        Resources.NodeFactory_PathNotFound + '\n' +
                        '"' + path + '"', e);
                }
            }

            // Knotendateien suchen und laden
            foreach (NodeLibraryDirectoryInfo ndi in libPaths)
            {
                // Pfad notieren
                AddAssemblyProbePath(ndi.Directory.FullName);

                // Only the top level is scanned and only for .dll files; executables in the
                // directory are not loaded as libraries, although TryBindAssembly can still
                // resolve them as dependencies.
                FileInfo[] files = ndi.Directory.GetFiles("*.dll", SearchOption.TopDirectoryOnly);

                // Each DLL also contributes a subdirectory named after it, for example lib/Foo for
                // lib/Foo.dll, as a probe path for its satellite and private assemblies; it is
                // pushed even when it does not exist.
                foreach (FileInfo fi in files)
                {
                    // pfad für satelittenassemblies bekanntmachen
                    AddAssemblyProbePath(Path.Combine(ndi.Directory.FullName, Path.GetFileNameWithoutExtension(fi.Name)));

                    // A file that is not a loadable assembly has already been traced by
                    // LoadAssembly and is skipped.
                    Assembly a = LoadAssembly(fi.FullName, false, true);
                    if (a == null) continue;

                    // The assembly's simple name decides collisions, not the file name, so a
                    // renamed copy of an already loaded assembly is still rejected.
                    if (assemblies.ContainsKey(a.GetName().Name))
                    {
                        CoreTrace.Warning(
                            104,
                            Resources.NodeFactory_AssemblyNameCollision + '\n' + fi.FullName);
                    }
                    else
                    {
                        AddNodeLibrary(a, ndi.Origin);
                    }
                }
            }

            foreach (string file in addLibs)
            {
                FileInfo fi = new FileInfo(file);
                // Files that do not exist are skipped without a trace. Existing ones also register
                // their own subdirectory as a probe path when that directory exists.
                if (fi.Exists)
                {
                    Assembly a = LoadAssembly(fi.FullName, true, true);
                    if (a == null) continue;

                    if (assemblies.ContainsKey(a.GetName().Name))
                    {
                        CoreTrace.Warning(
                            104,
                            Resources.NodeFactory_AssemblyNameCollision + '\n' + fi.FullName);
                    }
                    else
                    {
                        AddNodeLibrary(a, NodeLibraryOrigin.AdditionalAssembly);
                    }
                }
            }

            Type[] types;
            object[] da;
            int nCount = 0;
            // Iterates over a snapshot because an init method may call RegisterNode(string,
            // string), which can add libraries through CheckNodeAssembly; changing the dictionary
            // during direct enumeration would throw. Libraries added that way are not scanned in
            // this pass.
            foreach (NodeLibraryInfo nli in new List<NodeLibraryInfo>(assemblies.Values))
            {
                try
                {
                    // GetTypes runs before the init method, so an assembly whose types cannot all
                    // be loaded gets neither its init method nor any registrations.
                    types = nli.Assembly.GetTypes();
                    da = nli.Assembly.GetCustomAttributes(typeof(NodeLibDescriptorAttribute), false);
                    // The init method runs only when exactly one descriptor attribute is present,
                    // and before the library's own node types are registered.
                    if (da.Length == 1)
                    {
                        InitializeNodeLibrary(nli.Assembly, (NodeLibDescriptorAttribute)da[0]);
                    }

                    foreach (Type t in types)
                    {
                        // Only public, non-abstract types implementing INode count; nested public
                        // types are excluded because IsPublic is false for them.
                        if (t.IsPublic && !t.IsAbstract && typeof(INode).IsAssignableFrom(t))
                        {
                            RegisterNode(nli, t);
                            // Counts every matching type, including ones RegisterNode skips
                            // because an init method already registered them.
                            nCount++;
                        }
                    }
                }
                catch (ReflectionTypeLoadException ex)
                {
                    // The trace receives the outer exception followed by each loader exception,
                    // which describe the individual types that failed.
                    List<Exception> errs = new List<Exception>();
                    errs.Add(ex);
                    errs.AddRange(ex.LoaderExceptions);
                    CoreTrace.Warning(
                        105,
                        String.Format(Resources.NodeFactory_RegisterAllAvailableNodes_ErrorBrowsingAssembly, Resources.Assembly, nli.Assembly.GetName().Name),
                        (object[])errs.ToArray()
                        );
                }
            }
            CoreTrace.Verbose(
                106,
                string.Format(
                    Resources.NodeFactory_RegisterAllAvailableNodes_NodeSearchFinished,
                    nCount));
        }

        private void InitializeNodeLibrary(Assembly a, NodeLibDescriptorAttribute da)
        {
            MethodInfo mi;
            try
            {
                // Looks up a public static method by the name in the descriptor. Overloads sharing
                // that name make the lookup ambiguous, which is traced and ends initialization.
                mi = da.DescriptorType.GetMethod(da.InitializeMethod, BindingFlags.Static | BindingFlags.Public);
            }
            catch (AmbiguousMatchException ex)
            {
                CoreTrace.ErrorF(
                    107,
                    String.Format(Resources.NodeFactory_InitializeNodeLibrary_InitMethodCouldNotBeIdentified, a.GetName().Name),
                    ex);
                return;
            }
            if (mi != null)
            {
                ParameterInfo[] pis = mi.GetParameters();
                // The parameter type must be exactly NodeFactory; a method taking a base type, an
                // interface or an extra parameter is rejected and not called.
                if (pis.Length != 1 || pis[0].ParameterType != typeof(NodeFactory))
                {
                    CoreTrace.ErrorF(
                        108,
                        Resources.NodeFactory_InitializeNodeLibrary_InvalidInitMethodSignature,
                        a.GetName().Name);
                }
                else
                {
                    try
                    {
                        // Exceptions thrown inside the init method arrive wrapped by reflection
                        // and are traced; the caller still registers the library's node types
                        // afterwards.
                        mi.Invoke(null, new object[] { this });
                    }
                    catch (Exception e)
                    {
                        CoreTrace.Error(
                            109,
                            string.Format(
                                Resources.NodeFactory_InitializeNodeLibrary_ExceptionCaughtWhileCallingInitMethod,
                                da.DescriptorType.Assembly.GetName().Name),
                            e);
                        return;
                    }
                    CoreTrace.VerboseF(
                        110,
                        Resources.NodeFactory_InitializeNodeLibrary_InitComplete,
                        a.GetName().Name);
                }
            }
            else
            {
                CoreTrace.ErrorF(
                    107,
                    Resources.NodeFactory_InitializeNodeLibrary_InitMethodNotFound,
                    a.GetName().Name);
            }
        }

        /// <summary>
        /// Registriert den Knoten einer Knotenbibliothek.
        /// </summary>
        /// <param name="assembly">.NET-Assembly in dem der Knoten zu suchen ist</param>
        /// <param name="typeName">Als voll qualifizierter Typname des gesuchten Knotens</param>
        /// <exception cref="ArgumentException">
        /// Die Exception wird geworfen, wenn das angegebene Assembly nicht geladen werden kann
        /// oder keinen Knoten des angegebenen Typs enthält.
        /// </exception>
        public void RegisterNode(string assembly, string typeName)
        {
            // The assembly argument may be a registered simple name or a file path;
            // CheckNodeAssembly resolves it. XmlRegistry.Read calls this overload for each
            // registry entry.
            NodeLibraryInfo nli = CheckNodeAssembly(assembly);
            if (nli != null)
            {
                // With throwOnError false, an unknown name returns null, which becomes the
                // ArgumentException below; the name must be the full, case-sensitive type name.
                Type t = nli.Assembly.GetType(typeName, false);
                if (t != null)
                {
                    RegisterNode(nli, t);
                    return;
                }
                throw new ArgumentException(
                    String.Format(
                        Resources.NodeFactory_RegisterNode_CouldNotResolveTypename,
                        typeName));
            }
            throw new ArgumentException(
                String.Format(
                    Resources.NodeFactory_RegisterNode_CouldNotLoadAssembly,
                    assembly));
        }

        /// <summary>
        /// The library registered under the name, or the one loaded from the name as a path; a
        /// library loaded before under its simple name is not added twice. Null when none loads.
        /// </summary>
        private NodeLibraryInfo CheckNodeAssembly(string name)
        {
            NodeLibraryInfo nli;
            if (!assemblies.TryGetValue(name, out nli))
            {
                // Assembly.LoadFile expects a path. A bare simple name normally fails here, gets
                // logged, and yields null.
                Assembly assembly = LoadAssembly(name, true, true);
                if (assembly != null && !assemblies.TryGetValue(assembly.GetName().Name, out nli))
                    nli = AddNodeLibrary(assembly, NodeLibraryOrigin.Implicit);
            }
            return nli;
        }

        public void RegisterNode(NodeLibraryInfo nodeLib, Type type)
        {
            // The wrapper constructor throws ArgumentException for a type that does not implement
            // INode, so such types never reach the list.
            NodeTypeWrapper ntw = new NodeTypeWrapper(type);
            // Duplicate types are found by a linear scan comparing Type identity, so NodeCount
            // counts only newly added types.
            if (list.Exists(delegate(NodeTypeWrapper w) { return w.Equals(ntw); })) return;
            nodeLib.NodeCount++;
            list.Add(ntw);
        }

        #endregion

        #region Node Creation

        /// <summary>
        /// Erstellt einen neuen Knoten, der über seinen festgelegten Typnamen selektiert wird.
        /// </summary>
        /// <param name="type">Der eindeutiger Typname des Knotens</param>
        /// <returns>
        /// Die neue <see cref="INode"/>-Instanz oder <c>null</c>, falls dieser Knoten
        /// nicht verfügbar oder nicht ausführbar ist.
        /// </returns>
        /// <seealso cref="INode"/>
        public INode LoadNode(string type)
        {
            // NSubGraph and NFlag are created directly, even when they are not in the registration
            // list; every other name must match a registered type's full name exactly.
            if (type.Equals(typeof(Nodes.NSubGraph).FullName))
            {
                return CreateNodeInstance(typeof(Nodes.NSubGraph));
            }
            else if (type.Equals(typeof(Nodes.NFlag).FullName))
            {
                return CreateNodeInstance(typeof(Nodes.NFlag));
            }
            else
            {
                NodeTypeWrapper w = NodeTypeWrapperByName(type);
                if (w != null)
                {
                    return CreateNodeInstance(w.Type);
                }
                return null;
            }
        }

        /// <summary>
        /// Accepts any INode type, registered or not; the wrapper only serves to reject non-INode
        /// types, whose ArgumentException becomes null.
        /// </summary>
        public INode LoadNode(Type type)
        {
            try
            {
                NodeTypeWrapper w = new NodeTypeWrapper(type);
                return CreateNodeInstance(w.Type);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        /// <summary>
        /// Loads from a file path and returns null after tracing any failure. With
        /// registerProbePath, libs/Foo.dll adds libs/Foo as a probe path when that directory
        /// exists; this happens before the load, so the path stays even if the load fails.
        /// </summary>
        public Assembly LoadAssembly(string path, bool registerProbePath, bool traceSuccess)
        {
            if (registerProbePath)
            {
                string dirName = Path.GetDirectoryName(path);
                string entryName = Path.GetFileNameWithoutExtension(path);
                string probePath = Path.Combine(dirName, entryName);
                if (Directory.Exists(probePath))
                {
                    AddAssemblyProbePath(probePath);
                    CoreTrace.VerboseF(
                        Resources.NodeFactory_ProbingPathAdded,
                        probePath);
                }
            }
            // Try to load
            try
            {
                // Assembly.LoadFile requires an absolute path; a relative path or a bare name
                // throws and ends in the catch below.
                Assembly newAssembly = Assembly.LoadFile(path);
                if (traceSuccess)
                {
                    CoreTrace.Verbose(
                        111,
                        Resources.NodeFactory_LoadAssembly_OK,
                        LogTools.Format(newAssembly));
                }
                return newAssembly;
            }
            catch (Exception e)
            {
                CoreTrace.Error(
                    112,
                    Resources.NodeFactory_LoadAssembly_Failed,
                    (Resources.Path + ": " + path), e);
                return null;
            }
        }

        /// <summary>
        /// Searches linearly by exact full type name; a miss is traced as a warning and returns
        /// null, which LoadNode passes on.
        /// </summary>
        private NodeTypeWrapper NodeTypeWrapperByName(string id)
        {
            foreach (NodeTypeWrapper w in list)
            {
                if (w.Equals(id)) return w;
            }
            CoreTrace.Warning(
                113,
                Resources.NodeFactory_NodeTypeWrapperByName_Failed,
                ("ID: " + id));
            return null;
        }

        /// <summary>
        /// Erstellt eine neue <c>Node</c>-Instanz des angegebenen Typs.
        /// </summary>
        /// <param name="nodeType">Der Typ der gewünschten <see>Node</see>.</param>
        /// <returns>Die erstellte <c>Node</c> oder <c>null</c>, falls kein parameterloser Konstruktor existiert oder dessen Aufruf fehlschlägt.</returns>
        public INode CreateNodeInstance(Type nodeType)
        {
            // existiert ein c'tor?
            ConstructorInfo ci = nodeType.GetConstructor(new Type[] { });
            // GetConstructor with an empty type array finds only a public parameterless
            // constructor; a type with only non-public or parameterized constructors is reported
            // here.
            if (ci == null)
            {
                CoreTrace.Error(
                    114,
                    Resources.NodeFactory_NoConstructor,
                    Resources.Node + ": " + nodeType.FullName);
                return null;
            }
            // Mit c'tor initialisieren
            try
            {
                // The result is cast to Node, so an INode type not derived from Node throws
                // InvalidCastException here, which the catch turns into null like a failing
                // constructor.
                return (Node)ci.Invoke(new object[] { });
            }
            catch (Exception e)
            {
                CoreTrace.Error(
                    115,
                    Resources.NodeFactory_ConstructorInvokeException,
                    Resources.Node + ": " + nodeType.FullName, e);
                return null;
            }
        }

        #endregion

        /// <summary>
        /// Gibt die geladenen Knotenbibliotheken zurück.
        /// </summary>
        public IEnumerable<NodeLibraryInfo> NodeLibraries
        {
            get
            {
                // Returns the dictionary's live value collection, so libraries added later appear
                // in it, and enumerating it while libraries are being added throws.
                return assemblies.Values;
            }
        }

        #region NodeTypeWrapper

        /// <summary>
        /// <see cref="NodeTypeWrapper"/> enthält die Typinformationen für eine INode-Klasse.
        /// Mittels <see cref="Type"/> kann der .NET-Typ abgefragt werden.
        /// Der Knoten wird über den voll qualifizierten Typnamen eindeutig identifiziert.
        /// </summary>
        public class NodeTypeWrapper
        {
            #region Properties

            private readonly Type type;
            public Type Type { get { return type; } }

            private readonly string caption;
            public string Caption { get { return caption; } }

            private readonly string group;
            public string Group { get { return @group; } }

            private readonly string description;
            public string Description { get { return description; } }
            #endregion

            /// <summary>
            /// Validates the type first, then takes caption, group and description from the
            /// NodeInfoAttribute. Without the attribute it falls back to the full type name, the
            /// default group name and the default description.
            /// </summary>
            public NodeTypeWrapper(Type type)
            {
                this.type = type;

                if (!typeof(INode).IsAssignableFrom(type))
                {
                    throw new ArgumentException(Resources.NodeTypeWrapper_DoesNotImplementINode);
                }

                NodeInfoAttribute a = NodeInfoAttribute.FromNode(type);
                if (a != null)
                {
                    this.caption = a.Caption;
                    this.group = a.Group;
                    this.description = a.Description;
                }
                else
                {
                    this.caption = type.FullName;
                    this.group = Resources.NodeTypeWrapper_DefaultGroupName;
                    this.description = Resources.NodeTypeWrapper_DefaultDescription;
                }
            }

            /// <summary>
            /// Compares ordinally with the full type name and is used by NodeTypeWrapperByName;
            /// these overloads do not override object.Equals.
            /// </summary>
            public bool Equals(string typeName)
            {
                return this.type.FullName.Equals(typeName);
            }

            public bool Equals(NodeTypeWrapper ntw)
            {
                // Two wrappers are equal when they wrap the same Type object, whatever their
                // captions.
                return this.Type == ntw.Type;
            }

            public override string ToString()
            {
                // Gives, for example, Math: Add for group Math and caption Add.
                return this.Group + ": " + this.Caption;
            }
        }

        #endregion

        #region XML Routines

        /// <summary>
        /// Reads and writes the registration list as registry/nodeTypes/nodeType elements with
        /// assembly and class attributes, on behalf of the NodeFactory it is given.
        /// </summary>
        private class XmlRegistry
        {
            private const string NS = "http://soltanors.example";
            private readonly NodeFactory loader;
            private readonly string file;

            /// <summary>
            /// Set by the validation callback; ValidationMessage keeps the last message reported.
            /// </summary>
            private bool validationFailed = false;
            private string validationMessage = null;

            public XmlRegistry(NodeFactory loader, string file)
            {
                this.loader = loader;
                this.file = file;
            }

            public string ValidationMessage
            {
                get
                {
                    return validationMessage;
                }
            }

            public bool Read()
            {
                XmlReaderSettings readSettings = new XmlReaderSettings();
                readSettings.ValidationType = ValidationType.None;
                readSettings.CloseInput = true;
                XmlReader xdoc = XmlReader.Create(file);
                XPathDocument xdoca = new XPathDocument(xdoc);
                XPathNavigator nav = xdoca.CreateNavigator();
                validationFailed = false;
                validationMessage = null;
                // Validates the whole document against the schemas from Xml.Schemas before
                // anything is registered, so an invalid file registers nothing.
                nav.CheckValidity(Xml.Schemas, new ValidationEventHandler(ValidationEventHandler));
                if (validationFailed)
                {
                    xdoc.Close();
                    return false;
                }
                // Each entry goes through RegisterNode(string, string); an unresolvable entry
                // throws ArgumentException out of Read, and the entries before it stay registered.
                XPathNodeIterator it = Xml.Select(nav, "//dn:registry/dn:nodeTypes/dn:nodeType");
                while (it.MoveNext())
                {
                    string assembly = Xml.SelectSingle(it.Current, "@assembly").Value;
                    string type = Xml.SelectSingle(it.Current, "@class").Value;
                    loader.RegisterNode(assembly, type);
                }

                xdoc.Close();
                return true;
            }

            public void Write()
            {
                XmlWriterSettings writeSettings = new XmlWriterSettings();
                writeSettings.Indent = true;
                writeSettings.IndentChars = "  ";
                writeSettings.CloseOutput = true;
                // Creating the writer replaces an existing file; entries follow registration
                // order.
                XmlWriter w = XmlWriter.Create(file, writeSettings);
                w.WriteStartDocument();
                Xml.StartEl(w, "registry");
                Xml.StartEl(w, "nodeTypes");
                foreach (NodeTypeWrapper ntw in loader.NodeTypeWrappers)
                {
                    Xml.StartEl(w, "nodeType");
                    // Only the simple assembly name is stored, so on reading it resolves only
                    // against libraries already registered under that name, as CheckNodeAssembly
                    // describes.
                    Xml.Attr(w, "assembly", ntw.Type.Assembly.GetName().Name);
                    Xml.Attr(w, "class", ntw.Type.FullName);
                    Xml.EndEl(w);
                }
                Xml.EndEl(w);
                Xml.EndEl(w);
                w.Close();
            }

            /// <summary>
            /// The severity is not checked, so a warning fails validation like an error.
            /// </summary>
            private void ValidationEventHandler(object sender, ValidationEventArgs e)
            {
                validationFailed = true;
                validationMessage = e.Message;
            }
        }

        /// <summary>
        /// Liest die Knotenregistrierung aus einer XML-Datei und registriert die referenzierten Knoten.
        /// Nicht geladene Knotenbibliotheken werden dabei nachgeladen.
        /// </summary>
        /// <param name="file">Die Datei, die geöffnet wird.</param>
        public void ReadFromXmlFile(string file)
        {
            XmlRegistry reader = new XmlRegistry(this, file);
            // A failed validation is traced with its message rather than thrown; parse and
            // registration errors still propagate as exceptions.
            if (!reader.Read())
            {
                CoreTrace.Error(
                    116,
                    Resources.NodeFactory_ReadFromXmlFile_Failed,
                    (Resources.File + ": " + file), reader.ValidationMessage);
            }
        }

        /// <summary>
        /// Schreibt die XML-Darstellung der Registry in die gegebene Datei.
        /// </summary>
        /// <param name="file">Die Datei, die geschrieben wird.</param>
        public void WriteToXmlFile(string file)
        {
            XmlRegistry writer = new XmlRegistry(this, file);
            writer.Write();
        }

        #endregion

    }

}
