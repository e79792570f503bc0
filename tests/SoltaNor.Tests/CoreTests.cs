/*
 * Tests for the core: saving and restoring a graph, running one, settings, message text and
 * refused graph files. Each graph test builds a Runtime with multithreading off and adds nodes to
 * a Graph, either through the node factory or by constructing them directly. It then stores and
 * restores the graph, or activates it, and checks ports and tokens. NewRuntime, Add and Connect
 * set up the shared path: the factory loads a node, its port defaults are set, it joins the graph
 * and is named, and each connection is checked before it is made. Every test gets fresh temp
 * directories from NewDir, so no files are shared between tests or runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using SoltaNor.Core;
using SoltaNor.Core.Nodes;
using SoltaNor.Persistence;
using Xunit;

namespace SoltaNor.Tests
{
    /// <summary>
    /// The core saves and restores graphs, runs them, keeps settings and refuses graph
    /// files it cannot load.
    /// </summary>
    [Collection("core-console")]
    public class CoreTests
    {
        /// <summary>
        /// The test assembly's directory, taken from its CodeBase URI as a local path. NewRuntime
        /// loads the example node library from here and gives it to the configuration.
        /// </summary>
        internal static string Bin => Path.GetDirectoryName(new Uri(typeof(CoreTests).Assembly.CodeBase).LocalPath);

        internal static string NewDir()
        {
            // The GUID in "N" format is 32 hex digits without dashes, so every call gives a new
            // directory. Nothing here deletes the directories afterwards.
            string dir = Path.Combine(Path.GetTempPath(), "soltanor-core-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>A runtime that knows the 013 example nodes, loaded as the node factory loads libraries.</summary>
        static Runtime NewRuntime(bool withExamples)
        {
            // Each runtime gets its own fresh directory next to Bin but shares the process-wide
            // default message bus.
            var rt = new Runtime(new DefaultConfiguration(Bin, NewDir()), MessageBus.DefaultInstance);
            // The activation test asserts straight after ActivateNodes without waiting, so it
            // depends on this setting.
            rt.ThreadManager.UseMultiThreading = false;
            // Example nodes are registered only on request. The library-path test starts without
            // them so it can register single types itself.
            if (withExamples)
                rt.NodeFactory.RegisterAllAvailableNodes(new string[0], new[] { Path.Combine(Bin, "SoltaNor.Examples.dll") }, false, false);
            return rt;
        }

        static INode Add(Runtime rt, IGraph g, string type, string name)
        {
            INode n = rt.NodeFactory.LoadNode(type);
            // Port defaults are set before the node joins the graph. Callers then overwrite single
            // in-port values with UpdateToken.
            n.OnInitPortDefaults();
            g.Children.Add(n);
            n.Name = name;
            return n;
        }

        static void Connect(INode from, string outPort, INode to, string inPort)
        {
            // IsConnectableTo reports the data type the link would carry, and Connect uses that
            // same type. The assert stops the test at the first pair of ports that do not fit.
            var op = (OutPort)from[outPort];
            Assert.True(op.IsConnectableTo(to[inPort], out Type t));
            op.Connect((InPort)to[inPort], t);
        }

        /// <summary>
        /// The graph is x.c -&gt; y.a -&gt; flag, with fixed values on both b ports and x.a marked
        /// as a super port. It is stored to XML and read back through a second storage object.
        /// Restored nodes are new instances, so they are found by name and checked with Assert.Same
        /// against each other rather than against the originals.
        /// </summary>
        [Fact]
        public void StoredGraphIsRestoredWithNodesConnectionsAndInPortValues()
        {
            Runtime rt = NewRuntime(true);
            var g = new Graph();
            rt.Children.Add(g);
            g.Name = "round trip";
            g.Description = "x + 5 -> y + 7 -> flag";
            INode x = Add(rt, g, "SoltaNor.Examples.NExampleAddition", "x");
            INode y = Add(rt, g, "SoltaNor.Examples.NExampleAddition", "y");
            INode flag = Add(rt, g, typeof(NFlag).FullName, "flag");
            Connect(x, "c", y, "a");
            Connect(y, "c", flag, "flag");
            ((InPort)x["b"]).UpdateToken(new Token(5));
            ((InPort)y["b"]).UpdateToken(new Token(7));
            // The super-port flag and name are set only to check that both survive the round trip.
            x["a"].IsSuperPort = true;
            x["a"].SuperName = "in";
            string file = Path.Combine(NewDir(), "graph.xml");

            new XmlGraphStorage(rt, file).Store(g);
            IGraph r = new XmlGraphStorage(rt, file).Restore();

            Assert.NotNull(r);
            Assert.Equal("round trip", r.Name);
            // The names are sorted because the test makes no claim about the order of the restored
            // children.
            Assert.Equal(new[] { "flag:NFlag", "x:NExampleAddition", "y:NExampleAddition" },
                r.Children.Select(n => n.Name + ":" + n.GetType().Name).OrderBy(s => s).ToArray());
            INode rx = r.Children.Single(n => n.Name == "x");
            INode ry = r.Children.Single(n => n.Name == "y");
            INode rf = r.Children.Single(n => n.Name == "flag");
            // The out-port that feeds y.a must belong to the restored x. This shows the links were
            // rebuilt between restored nodes.
            OutPort yIn = ((InPort)ry["a"]).ConnectedOutPort;
            Assert.Same(rx, yIn.Parent);
            Assert.Equal("c", yIn.Name);
            Assert.Same(ry, ((InPort)rf["flag"]).ConnectedOutPort.Parent);
            // x.a was never connected, so it must stay unconnected after restore even though it is
            // a super port.
            Assert.False(((InPort)rx["a"]).IsConnected);
            Assert.Equal(5, ((InPort)rx["b"]).CurrentToken.Value);
            Assert.Equal(7, ((InPort)ry["b"]).CurrentToken.Value);
            Assert.True(rx["a"].IsSuperPort);
            Assert.Equal("in", rx["a"].SuperName);
            g.Dispose();
            r.Dispose();
        }

        /// <summary>Sends twice its in-port value.</summary>
        public class Doubler : Node
        {
            /// <summary>
            /// The port is declared by attribute. X holds the in-port value when Work runs, and Out
            /// is the handler Send writes to.
            /// </summary>
            [InPort("x")]
            public int X { get; set; }

            [OutPort("out")]
            public OutPortHandler<int> Out;

            public override void Work()
            {
                Send(Out, 2 * X);
            }
        }

        /// <summary>Keeps the token set it is given.</summary>
        public class Sink : StreamNode
        {
            /// <summary>
            /// Stays null until Work has run once, after which it holds the last token set.
            /// </summary>
            public TokenSet Received;

            public Sink()
            {
                // The created ports are not kept in fields. The node's indexer still finds them by
                // name, so creating a port attaches it to the node. Port "a" takes int, and "b" is
                // declared without a type.
                new InPort(this, "a", typeof(int));
                new InPort(this, "b");
            }

            public override void Work(TokenSet ts)
            {
                Received = ts;
            }
        }

        [Fact]
        public void NodeOfANotYetLoadedLibraryIsRegisteredByItsPath()
        {
            Runtime rt = NewRuntime(false);
            string lib = Path.Combine(Bin, "SoltaNor.Examples.dll");

            // Registration goes by library file and full type name on a runtime that has not
            // loaded the example library.
            rt.NodeFactory.RegisterNode(lib, "SoltaNor.Examples.NExampleAddition");
            rt.NodeFactory.RegisterNode(lib, "SoltaNor.Examples.NTripleProduct");

            Assert.NotNull(rt.NodeFactory.LoadNode("SoltaNor.Examples.NExampleAddition"));
            Assert.NotNull(rt.NodeFactory.LoadNode("SoltaNor.Examples.NTripleProduct"));
        }

        [Fact]
        public void ActivatedGraphCarriesTokenToConnectedInPortAndTokenSet()
        {
            Runtime rt = NewRuntime(false);
            var g = new Graph();
            rt.Children.Add(g);
            var source = new Doubler();
            var sink = new Sink();
            g.Children.Add(source);
            g.Children.Add(sink);
            // Doubler.out (int) feeds sink.a, while sink.b gets no link and only a fixed Invalid
            // token.
            Connect(source, "out", sink, "a");
            var a = (InPort)sink["a"];
            ((InPort)sink["b"]).UpdateToken(new Token(TokenState.Invalid));
            ((InPort)source["x"]).UpdateToken(new Token(21));

            g.ActivateNodes();

            // 21 on the Doubler's x becomes 2 * 21 = 42 on sink.a.
            Assert.Equal(42, a.CurrentToken.Value);
            Assert.NotNull(sink.Received);
            // The token set can be indexed by the port object and by the port name.
            Assert.Equal(42, sink.Received[a].Value);
            Assert.Equal(TokenState.Invalid, sink.Received["b"].State);
            // The set's lowest state is b's Invalid, even though a holds a valid 42.
            Assert.Equal(TokenState.Invalid, sink.Received.MinTokenState);
            g.Dispose();
        }

        [Fact]
        public void MappedOutPortFollowsTheTypeItsInPortSelects()
        {
            var source = new Doubler();
            var sink = new Sink();
            // The port offers object and int in that order. The mapped provider has an entry only
            // for int, mapping it to string.
            var types = new InPortDataTypeProvider(typeof(object), typeof(int));
            var ip = new InPort(sink, "m", types);
            var mapped = new MappingOutPortDataTypeProvider(ip, new System.Collections.Generic.Dictionary<Type, Type> { { typeof(int), typeof(string) } });
            Connect(source, "out", sink, "m");
            // With object still on offer, the port selects object even though the connected source
            // sends int. The mapping has no entry for object, so the mapped type is null.
            Assert.Equal(typeof(object), ip.SupportedDataType);
            Assert.Null(mapped.SupportedDataType);

            // The provider drops object: the port, still connected, selects int.
            types.RejectChanges();
            // The list change takes effect through CommitChanges, after which the connected port
            // falls back to int and the mapped type follows it to string.
            types.DataTypeList.Remove(typeof(object));
            types.CommitChanges();
            Assert.Equal(typeof(int), ip.SupportedDataType);
            Assert.Equal(typeof(string), mapped.SupportedDataType);
        }

        [Fact]
        public void SettingsGroupIsStoredAndReadBack()
        {
            string dir = NewDir();
            // Both managers use one directory, so the second reads what the first wrote.
            var sm = new SettingsManager(dir);
            sm.RegisterGroup("runtime");
            IPropertyWriter w = sm.GetWriter("runtime");
            w.WriteProperty("threads", 3);
            // The angle brackets and ampersand check that XML escaping survives the round trip.
            w.WriteProperty("name", "a <b> & c");
            w.WriteProperty("none", (string)null);
            sm.WriteAllGroups();

            var sm2 = new SettingsManager(dir);
            sm2.RegisterGroup("runtime");
            sm2.ReadAllGroups();
            IPropertyReader r = sm2.GetReader("runtime");

            // Each group is written to a file named after it with ".settings.xml" appended.
            Assert.True(File.Exists(Path.Combine(dir, "runtime.settings.xml")));
            Assert.Equal(3, r.ReadPropertyAsInt32("threads", 0));
            Assert.Equal("a <b> & c", r.ReadPropertyAsString("name", null));
            Assert.Null(r.ReadPropertyAsString("none", "default"));
        }

        [Fact]
        public void MessageLinesAreIndentedOnceUnderTheText()
        {
            var w = new StringWriter();
            // The timestamp is off so the text is fixed. The message mixes a CRLF and a bare LF
            // line break.
            new MessageWriter(w) { WriteTimeStamp = false }.WriteMessage(new Message(TraceEventType.Information, "t", 0, "a\r\nb\nc"));

            string nl = Environment.NewLine;
            // "[Information] " is 14 characters, so each later line is indented by 14 spaces. Both
            // kinds of break come out as Environment.NewLine.
            Assert.Equal("[Information] a" + nl + "              b" + nl + "              c" + nl, w.ToString());
        }

        /// <summary>
        /// Case one is a file at version 2.0, refused with the format error naming 2.1. Case two is
        /// a 2.1 file that depends on an assembly that cannot be found, refused with the
        /// missing-library message naming it.
        /// </summary>
        [Theory]
        [InlineData("2.0", "", "XmlGraphStorage_FileFormatErr", "2.1")]
        [InlineData("2.1", "<dn:assembly>Nowhere.Lib, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null</dn:assembly>", "XmlGraphStorage_RequiredNodeLibMissing", "Nowhere.Lib")]
        public void GraphFileIsRefusedWithTheCodesMessage(string version, string extraDependency, string messageKey, string detail)
        {
            string file = Path.Combine(NewDir(), "refused.xml");
            // The core dependency names the real core assembly, so only the fault under test can
            // make Restore refuse the file.
            File.WriteAllText(file,
                "<dn:project version=\"" + version + "\" xmlns:dn=\"http://soltanors.example\"><dn:dependencies><dn:core>" +
                typeof(Runtime).Assembly.GetName().FullName + "</dn:core>" + extraDependency +
                "</dn:dependencies><dn:graph><dn:name>g</dn:name><dn:description /><dn:properties /></dn:graph></dn:project>");
            // The expected text is read from the core's own resources, so the test follows any
            // change to their wording.
            string message = new ResourceManager("SoltaNor.Properties.Resources", typeof(Runtime).Assembly).GetString(messageKey);
            // The template is cut at its first '{', so only its fixed text is searched for. For
            // example, "Abc {0}" becomes "Abc ", and a template without '{' is kept whole.
            message = message.Substring(0, message.IndexOf('{') < 0 ? message.Length : message.IndexOf('{'));
            var log = new StringWriter();
            var listener = new TextWriterTraceListener(log);
            TraceSource core = CoreTrace.TraceSource;
            // The shared trace source's level and listeners are restored in finally, so later
            // tests in the same xUnit collection, which run one after another, see them unchanged.
            SourceLevels level = core.Switch.Level;
            core.Listeners.Add(listener);
            // Warning level makes the source record warnings and errors.
            core.Switch.Level = SourceLevels.Warning;
            IGraph g;
            try
            {
                g = new XmlGraphStorage(NewRuntime(false), file).Restore();
            }
            finally
            {
                core.Switch.Level = level;
                core.Listeners.Remove(listener);
                // Flushing before the log is read makes sure every written line is in the
                // StringWriter.
                listener.Flush();
            }

            // A refused file comes back as null rather than an exception. The reason only shows in
            // the trace log.
            Assert.Null(g);
            Assert.Contains(message, log.ToString());
            Assert.Contains(detail, log.ToString());
        }
    }
}
