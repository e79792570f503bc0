/*
 * Tests for nodes that wrap CLR members: constructors, fields, properties, methods, events, casts
 * and compiled code. Most tests build a node from reflection data, put it in a graph owned by a
 * new single-threaded runtime, and record every token its out-ports send. They then push values
 * into in-ports and activate the node. One test runs the service executable under mono on an
 * example graph and checks its console output. Another checks which node types the member factory
 * offers for each kind of member. The WinForms test is in its own xUnit collection and checks that
 * the application node's message loop runs tasks from the thread manager.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SoltaNor.Core;
using SoltaNor.Ext.Objects;
using SoltaNor.Lib.Objects;
using Xunit;

namespace SoltaNor.Tests
{
    /// <summary>
    /// The CLR object nodes of 016 on their library 006.
    /// </summary>
    public class ObjectsTests
    {
        /// <summary>Raises an instance and a static event on request.</summary>
        public class Ticker
        {
            public event EventHandler Tick;
            public static event EventHandler Ping;
            /// <summary>
            /// Both events are raised without a null check, so a subscriber must exist before
            /// RaiseTick or RaisePing is called, or the call throws NullReferenceException.
            /// </summary>
            public void RaiseTick(EventArgs e) { Tick(this, e); }
            public static void RaisePing() { Ping(null, EventArgs.Empty); }
        }

        /// <summary>Calls the node's own Compile, which CodeSource calls before it shows a message box.</summary>
        class CSharp : NCSharpCode
        {
            /// <summary>
            /// The source is set without compiling, so Try returns the result of this single
            /// Compile call.
            /// </summary>
            public CodeCompilerResult Try(string source) { SetCodeSourceWithoutCompilation(source); return Compile(); }
        }

        class VBNet : NVBNETCode
        {
            /// <summary>
            /// This compiles whatever source the node holds from its construction.
            /// </summary>
            public CodeCompilerResult Try() { return Compile(); }
        }

        internal static Runtime NewRuntime(bool objectsLib)
        {
            // The node libraries are found under the system path, and the temp path is used as the
            // workspace.
            var rt = new Runtime(new DefaultConfiguration(CockpitTests.SystemPath(), Path.GetTempPath()), MessageBus.DefaultInstance);
            rt.ThreadManager.UseMultiThreading = false;
            // Only with objectsLib is the objects library registered from the nodelibs folder.
            if (objectsLib)
                rt.NodeFactory.RegisterAllAvailableNodes(new string[0],
                    new[] { Path.Combine(CockpitTests.SystemPath(), "nodelibs", "SoltaNor.Lib.Objects.dll") }, false, false);
            return rt;
        }

        static Graph NewGraph(params INode[] nodes)
        {
            var g = new Graph();
            // Each graph gets its own runtime, which is reached only through the graph afterwards.
            NewRuntime(false).Children.Add(g);
            foreach (var n in nodes) g.Children.Add(n);
            return g;
        }

        static List<Token> Watch(INode n, string port)
        {
            // Every token sent is recorded in order, including NotSet ones.
            var tokens = new List<Token>();
            ((OutPort)n[port]).TokenUpdate += (p, t) => tokens.Add(t);
            return tokens;
        }

        static void Feed(INode n, string port, object value)
        {
            ((InPort)n[port]).UpdateToken(new Token(value));
            // The node is activated after the token arrives, so it runs on the new value.
            n.Activate();
        }

        [Fact]
        public void ConsoleProgramRunsTheMemberNodesOfTheExampleGraph()
        {
            string build = CockpitTests.SystemPath();
            // -wsp names a fresh workspace, and each -in gives a graph input a name and a value.
            // The graph path is relative to the working directory, which is the parent of the
            // build folder.
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(build, "SoltaNor.Service.exe") + "\" -wsp \"" + CoreTests.NewDir() +
                "\" -in text \"Hello wor\" -in more ld! -in length 5 -in key soltanor -in cache 42 -in size 4096 examples/objects.xml")
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Path.GetDirectoryName(build) };
            string output;
            using (Process p = Process.Start(psi))
            {
                // stderr is read asynchronously while stdout is read to the end, so a full pipe on
                // either stream cannot block the child.
                Task<string> err = p.StandardError.ReadToEndAsync();
                output = p.StandardOutput.ReadToEnd();
                // The test fails if the service has not exited within 60 seconds.
                Assert.True(p.WaitForExit(60000));
                output += err.Result;
            }

            // new StringBuilder("Hello wor").Append("ld!").Append((string)null), Length = 5, ToString() and Length
            Assert.Contains("graph flag changed: Hello = Valid", output);
            Assert.Contains("graph flag changed: length 5 = Valid", output);
            // CspParameters.KeyContainerName written and read; Regex.CacheSize and
            // PerformanceCounter.DefaultFileMappingSize written statically and read back.
            Assert.Contains("graph flag changed: soltanor = Valid", output);
            Assert.Contains("graph flag changed: cache 42 = Valid", output);
            Assert.Contains("graph flag changed: size 4096 = Valid", output);
            // Any warning line from the service fails the test.
            Assert.DoesNotContain("[Warning]", output);
        }

        [Fact]
        public void EventNodesDeliverSenderArgsAndTrigger()
        {
            var ev = new NEvent(typeof(Ticker).GetEvent("Tick"));
            var st = new NStaticEvent(typeof(Ticker).GetEvent("Ping"));
            Graph g = NewGraph(ev, st);
            List<Token> sender = Watch(ev, "sender"), args = Watch(ev, "eventArgs"), trigger = Watch(ev, "triggerOut"), ping = Watch(st, "triggerOut");
            var ticker = new Ticker();
            var e = new EventArgs();

            // Handing over the instance and activating connects the node to that ticker's Tick
            // event.
            Feed(ev, "instance", ticker);
            ticker.RaiseTick(e);
            Ticker.RaisePing();

            Assert.Same(ticker, sender.Last().Value);
            Assert.Same(e, args.Last().Value);
            Assert.Equal(TokenState.Valid, trigger.Last().State);
            // The sender and the trigger carry the same token index, so they belong to one firing.
            Assert.Equal(sender.Last().Index, trigger.Last().Index);
            // Ping was raised once, so exactly one trigger token was recorded.
            Assert.Equal(TokenState.Valid, ping.Single().State);

            // An instance event is refused by the static event node, which stays on Ping.
            st.OnRestore(new Persistence.XmlPropertyReader(new Dictionary<string, Persistence.PropertyWrapper>
                { { "event", new Persistence.PropertyWrapper("event", ClrTools.GetDescriptor(typeof(Ticker).GetEvent("Tick")), false) } }));
            Ticker.RaisePing();
            // The second Ping still fires the node, which gives two valid tokens in total.
            Assert.Equal(2, ping.Count(t => t.State == TokenState.Valid));
            g.Dispose();
        }

        [Fact]
        public void CSharpCodeNodeCompilesItsStaticMethodAndRunsIt()
        {
            var code = new NCSharpCode();
            Graph g = NewGraph(code);
            // The node calls the static method named by CodeName. Its parameters a and b become
            // the ports in_a and in_b.
            code.CodeName = "Mul";
            code.CodeSource = "public static class C { public static int Mul(int a, int b) { return a * b; } }";
            List<Token> result = Watch(code, "result");

            ((InPort)code["in_a"]).UpdateToken(new Token(6));
            // in_a already holds 6, so activating on in_b = 7 gives 6 * 7 = 42.
            Feed(code, "in_b", 7);

            Assert.Equal(42, result.Last().Value);
            g.Dispose();
        }

        [Fact]
        public void CodeNodesReportTheCompilersMessage()
        {
            // The missing semicolon makes the compiler report CS1525.
            Assert.Contains("error CS1525", new CSharp().Try("public static class C { public static int Work(int a) { return a } }").ErrorMessage);
            // The code node looks for a method named Work. A class with only Other compiles but
            // fails with this message.
            Assert.Equal("The compiled code holds no public static method named Work.",
                new CSharp().Try("public static class C { public static int Other(int a) { return a; } }").ErrorMessage);
            // A warning alone (CS0168, unused local) is no failure.
            Assert.True(new CSharp().Try("public static class C { public static int Work(int a) { int x; return a; } }").IsSuccess);
            // Mono has no VB.NET compiler: the provider's exception becomes the message.
            CodeCompilerResult vb = new VBNet().Try();
            Assert.False(vb.IsSuccess);
            Assert.Contains("Error running vbnc", vb.ErrorMessage);
        }

        [Fact]
        public void FactoryCreatesTheNodeForADroppedMember()
        {
            // Registers the objects library's nodes before the member factories are used.
            NewRuntime(true);
            var sb = typeof(StringBuilder);
            // Each member is mapped to the node type names its variations should create, in order
            // and separated by spaces.
            var members = new Dictionary<MemberInfo, string>
            {
                { sb.GetConstructor(new[] { typeof(string) }), "NConstructor" },
                { typeof(System.Security.Cryptography.CspParameters).GetField("KeyContainerName"), "NRead NWrite" },
                { typeof(string).GetField("Empty"), "NStaticRead" },
                { sb.GetProperty("Length"), "NGet NSet" },
                { typeof(System.Text.RegularExpressions.Regex).GetProperty("CacheSize"), "NStaticGet NStaticSet" },
                { sb.GetMethod("Append", new[] { typeof(string) }), "NMethod" },
                { typeof(string).GetMethod("Concat", new[] { typeof(object), typeof(object) }), "NStaticMethod" },
                { typeof(Component).GetEvent("Disposed"), "NEvent" },
                { typeof(Ticker).GetEvent("Ping"), "NStaticEvent" },
            };
            foreach (var m in members)
            {
                var factory = new ObjectMemberNodeFactory(m.Key);
                INode created = null;
                factory.NodeCreated += (s, e) => created = e.Node;
                string nodes = string.Join(" ", factory.GetVariations().Select(v => factory.CreateNode(v).GetType().Name));

                Assert.Equal(m.Value, nodes);
                Assert.Equal(m.Value.Split(' ').Last(), created.GetType().Name);
            }
            // The second entry is the CspParameters field, whose two variations carry these
            // captions.
            Assert.Equal(new[] { "Read field", "Write field" },
                new ObjectMemberNodeFactory(members.Keys.ElementAt(1)).GetVariations().Select(v => v.Caption));
        }

        [Fact]
        public void MethodThatThrowsSendsNotSetAndNoTrigger()
        {
            var m = new NMethod(typeof(string).GetMethod("Substring", new[] { typeof(int) }));
            Graph g = NewGraph(m);
            List<Token> ret = Watch(m, "return"), trigger = Watch(m, "triggerOut");

            ((InPort)m["instance"]).UpdateToken(new Token("abc"));
            Feed(m, "in_startIndex", 1);
            // "abc".Substring(1) gives "bc". Substring(5) throws because 5 is past the length 3,
            // so the node sends a NotSet null and fires no trigger.
            Feed(m, "in_startIndex", 5);

            Assert.Equal(new object[] { "bc", null }, ret.Select(t => t.Value));
            Assert.Equal(TokenState.NotSet, ret.Last().State);
            Assert.Single(trigger);
            g.Dispose();
        }

        [Fact]
        public void CastPassesAssignableValuesAndDropsTheOthers()
        {
            var comparable = new NCast(typeof(IComparable));
            var toInt = new NCast(typeof(int));
            Graph g = NewGraph(comparable, toInt);
            List<Token> passed = Watch(comparable, "result"), number = Watch(toInt, "result");

            Feed(comparable, "source", "abc");
            Feed(comparable, "source", new object());
            Feed(toInt, "source", null);

            // "abc" implements IComparable and passes, while a plain object is dropped.
            Assert.Equal(new object[] { "abc" }, passed.Select(t => t.Value));
            // A null fed to the int cast sends nothing at all.
            Assert.Empty(number);
            g.Dispose();
        }
    }

    [Collection("WinForms")]
    public class ObjectsWinFormsTests
    {
        [Fact]
        public void WinFormsApplicationNodeRegistersItsSyncContext()
        {
            Runtime rt = ObjectsTests.NewRuntime(false);
            var g = new Graph();
            rt.Children.Add(g);
            var app = new NWinFormsApplication();
            g.Children.Add(app);
            var triggered = new List<Token>();
            ((OutPort)app["triggerOut"]).TokenUpdate += (p, t) => triggered.Add(t);

            // Activation starts the application node's message loop.
            g.ActivateNodes();
            // A task handed over right away runs on the message loop thread.
            string thread = null;
            var done = new ManualResetEvent(false);
            // A task run under the "winforms" key should run on the loop thread, named
            // WindowsFormsSyncContext.MsgLoop.
            rt.ThreadManager.RunTaskSingleThreaded("t", "winforms", () => { thread = Thread.CurrentThread.Name; done.Set(); });

            Assert.True(done.WaitOne(10000));
            Assert.Equal("WindowsFormsSyncContext.MsgLoop", thread);
            Assert.Equal(TokenState.Valid, triggered.Single().State);
            // After its first run, the node no longer asks to be activated.
            Assert.False(app.IsActivationRequired);
            rt.Dispose();
            // The loop closed with that runtime is not handed to the next one.
            Runtime next = ObjectsTests.NewRuntime(false);
            // After the first runtime is disposed, the sync context is registered again with the
            // new thread manager. A task must still finish within 10 seconds.
            WindowsFormsSyncContext.Register(next.ThreadManager);
            done.Reset();
            next.ThreadManager.RunTaskSingleThreaded("t", "winforms", () => done.Set());
            Assert.True(done.WaitOne(10000));
            next.Dispose();
        }
    }
}
