/*
 * Tests the channel library over loopback, both through the NChannel nodes in a runtime graph and
 * through ServerChannel and ClientChannel directly. The node tests build a runtime with NewGraph
 * and add server and client nodes through Server and Client. A client or server data out-port is
 * connected to an NFlag sink, the nodes are switched online, and WaitFor polls until the channel
 * state or the sent value shows up. Each node's channel is read from its non-public Channel
 * property. Stop takes the nodes offline and waits for their channels to vanish before it disposes
 * the runtime. The direct channel tests turn channel events into ManualResetEvents with 3 to 5 s
 * timeouts. NewGraph, Add, Set and WaitFor are internal and are also used by other test classes.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using de.torriren.nchannel;
using de.torriren.nchannel.codecs;
using SoltaNor.Core;
using Xunit;

namespace SoltaNor.Tests
{
    // 012 NChannel and the 015 NChannel nodes on 127.0.0.1.
    public class NChannelTests
    {
        // A runtime whose node factory loads the given library from build/nodelibs as the programs
        // do, and an empty graph in it.
        internal static IGraph NewGraph(string lib, out Runtime rt)
        {
            // The configuration is rooted at the build system path, with temp as workspace, on the
            // default message bus.
            rt = new Runtime(new DefaultConfiguration(CockpitTests.SystemPath(), Path.GetTempPath()), MessageBus.DefaultInstance);
            // Registers only the one library file named by lib; the two flags are passed as false.
            rt.NodeFactory.RegisterAllAvailableNodes(new string[0], new[] { Path.Combine(CockpitTests.SystemPath(), "nodelibs", lib + ".dll") }, false, false);
            IGraph g = new Graph();
            rt.Children.Add(g);
            return g;
        }

        internal static INode Add(Runtime rt, IGraph g, string type)
        {
            // Loads the node by its full type name. The assert turns an unknown name into a clear
            // failure.
            INode n = rt.NodeFactory.LoadNode(type);
            Assert.NotNull(n);
            // As the editor adds a node: into the graph, then its port defaults.
            g.Children.Add(n);
            // Port defaults are set only after the node is in the graph.
            n.OnInitPortDefaults();
            return n;
        }

        // Gives an in-port a value and activates the node, as a graph run does.
        internal static void Set(INode n, string port, object value)
        {
            ((InPort)n[port]).UpdateToken(new Token(value));
            // Activate lets the node work on the new token.
            n.Activate();
        }

        internal static bool WaitFor(Func<bool> condition, int ms = 8000)
        {
            // Checks every 50 ms until the condition holds or ms have passed; the default 8000 ms
            // allows at most 160 sleeps. The final call decides the result, so a condition that
            // becomes true on the last step still counts.
            for (int t = 0; t < ms && !condition(); t += 50) Thread.Sleep(50);
            return condition();
        }

        static int FreePort()
        {
            // Port 0 lets the system choose a free port. The listener is stopped again so the test
            // can bind that port itself.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        // The channel a 015 node holds (a protected property of its base class).
        static T ChannelOf<T>(INode n) where T : class
        {
            // Returns null while the node holds no channel, which Stop and Server poll for.
            return (T)n.GetType().GetProperty("Channel", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(n, null);
        }

        // Takes the nodes offline, waits until their channels are gone, then ends the runtime.
        static void Stop(Runtime rt, params INode[] nodes)
        {
            foreach (var n in nodes)
            {
                // Each node is switched off first, and Stop waits until its channel is released.
                Set(n, "online", false);
                Assert.True(WaitFor(() => ChannelOf<object>(n) == null));
            }
            // The runtime is disposed only after every node has let go of its channel.
            rt.Dispose();
        }

        static INode Server(Runtime rt, IGraph g, string kind, int port)
        {
            // kind is Transmitting or Receiving, so "Transmitting" gives
            // SoltaNor.Lib.NChannel.NTransmittingServer.
            INode s = Add(rt, g, "SoltaNor.Lib.NChannel.N" + kind + "Server");
            Set(s, "port", port);
            Set(s, "online", true);
            // Waits until the channel both exists and reports IsStarted, so a client can connect
            // right after.
            Assert.True(WaitFor(() => ChannelOf<ServerChannel>(s) != null && ChannelOf<ServerChannel>(s).IsStarted));
            return s;
        }

        static INode Client(Runtime rt, IGraph g, string kind, int port, bool reconnect = false)
        {
            INode c = Add(rt, g, "SoltaNor.Lib.NChannel.N" + kind + "Client");
            Set(c, "address", "127.0.0.1");
            Set(c, "port", port);
            Set(c, "autoReconnect", reconnect);
            // The client is returned offline; each test switches it online itself.
            return c;
        }

        [Fact]
        public void TransmittingServerSendsToReceivingClientAndCountsItGone()
        {
            IGraph g = NewGraph("SoltaNor.Lib.NChannel", out Runtime rt);
            int port = FreePort();
            INode server = Server(rt, g, "Transmitting", port);
            INode client = Client(rt, g, "Receiving", port);
            INode sink = Add(rt, g, "SoltaNor.Core.Nodes.NFlag");
            // The sink gives the client's data out-port a connection in the graph.
            Assert.True(((OutPort)client["data"]).TryConnect(sink["flag"]));
            Set(client, "online", true);
            // The server counts the client once the connection stands.
            Assert.True(WaitFor(() => ChannelOf<ServerChannel>(server).ConnectionCount == 1));

            Set(server, "data", 42);
            // ReadCopy shows the last value the client's out-port sent.
            Assert.True(WaitFor(() => Equals(((OutPort)client["data"]).ReadCopy.Value, 42)));

            Set(client, "online", false);
            // Taking the client offline must drop the server's count back to 0.
            Assert.True(WaitFor(() => ChannelOf<ServerChannel>(server).ConnectionCount == 0));
            Stop(rt, client, server);
        }

        [Fact]
        public void TransmittingClientSendsToReceivingServer()
        {
            IGraph g = NewGraph("SoltaNor.Lib.NChannel", out Runtime rt);
            int port = FreePort();
            INode server = Server(rt, g, "Receiving", port);
            INode sink = Add(rt, g, "SoltaNor.Core.Nodes.NFlag");
            Assert.True(((OutPort)server["data"]).TryConnect(sink["flag"]));
            INode client = Client(rt, g, "Transmitting", port);
            Set(client, "online", true);
            // A value given before the connection stands is queued by the client's connection.
            Set(client, "data", "hello");
            Assert.True(WaitFor(() => Equals(((OutPort)server["data"]).ReadCopy.Value, "hello")));

            Stop(rt, client, server);
        }

        [Fact]
        public void ClientRetriesUntilItsServerComes()
        {
            IGraph g = NewGraph("SoltaNor.Lib.NChannel", out Runtime rt);
            int port = FreePort();
            INode client = Client(rt, g, "Receiving", port, reconnect: true);
            INode sink = Add(rt, g, "SoltaNor.Core.Nodes.NFlag");
            Assert.True(((OutPort)client["data"]).TryConnect(sink["flag"]));
            Set(client, "online", true);
            // Connection refused: a temporary failure, counted, and retried after 2 s.
            Assert.True(WaitFor(() => ChannelOf<ClientChannel>(client)?.Connection?.Health.TotalStreamCreationFailures >= 1));
            // The failed attempt does not stop the channel.
            Assert.True(ChannelOf<ClientChannel>(client).IsStarted);

            // The server starts only after the failures, so the client's retry must find it.
            INode server = Server(rt, g, "Transmitting", port);
            Assert.True(WaitFor(() => ChannelOf<ServerChannel>(server).ConnectionCount == 1));
            Set(server, "data", 7);
            Assert.True(WaitFor(() => Equals(((OutPort)client["data"]).ReadCopy.Value, 7)));

            Stop(rt, client, server);
        }

        // A block whose header has an unknown type is an invalid reception: the server destroys it.
        [Fact]
        public void ServerDropsConnectionSendingAnInvalidBlock()
        {
            int port = FreePort();
            // The channel is used directly, without nodes: a string codec over a TCP provider on
            // loopback.
            var server = new ServerChannel(new StringCodec(), new TcpServerConnectionProvider { LocalInterfaceAddress = IPAddress.Loopback, LocalPort = port });
            var established = new ManualResetEvent(false);
            var destroyed = new ManualResetEvent(false);
            server.ConnectionEstablished += (s, e) => established.Set();
            server.ConnectionDestroyed += (s, e) => destroyed.Set();
            server.Start();
            using (var raw = new TcpClient())
            {
                raw.Connect(IPAddress.Loopback, port);
                Assert.True(established.WaitOne(5000));
                // The bytes are written to the raw socket, outside any channel framing, and make
                // up the block header described above.
                raw.GetStream().Write(new byte[] { 9, 0, 0, 0, 0, 0, 0, 0 }, 0, 8);
                Assert.True(destroyed.WaitOne(5000));
                // After the connection is destroyed, the server holds no connection.
                Assert.Equal(0, server.ConnectionCount);
            }
            server.Stop();
            server.Dispose();
        }

        // A port the provider rejects at once fails the start: the channel is not started.
        [Fact]
        public void ServerWithInvalidPortIsNotStarted()
        {
            // The port -1 is rejected by the provider when the channel starts.
            var server = new ServerChannel(new StringCodec(), new TcpServerConnectionProvider { LocalInterfaceAddress = IPAddress.Loopback, LocalPort = -1 });
            server.Start();
            // Start does not throw; the failure shows only in IsStarted.
            Assert.False(server.IsStarted);
            server.Dispose();
        }

        // A server that stops announces the closing; a client that may not reconnect closed
        // connections then destroys its connection, one that may reconnects.
        [Fact]
        public void ClosingAnnouncementEndsTheClientConnectionUnlessReconnectIsSet()
        {
            // The same scenario runs once without and once with reconnecting.
            foreach (bool reconnect in new[] { false, true })
            {
                int port = FreePort();
                var server = new ServerChannel(new StringCodec(), new TcpServerConnectionProvider { LocalInterfaceAddress = IPAddress.Loopback, LocalPort = port });
                var client = new ClientChannel(new StringCodec(), new TcpClientConnectionProvider { HostName = "127.0.0.1", Port = port }) { ReconnectClosedConnection = reconnect };
                var established = new ManualResetEvent(false);
                var received = new ManualResetEvent(false);
                var destroyed = new ManualResetEvent(false);
                string message = null;
                server.ConnectionEstablished += (s, e) => established.Set();
                client.MessageReceived += (s, e) => { message = (string)e.Message; received.Set(); };
                client.ConnectionDestroyed += (s, e) => destroyed.Set();
                server.Start();
                client.Start();
                Assert.True(established.WaitOne(5000));
                // Connections[0] is the only connection, the client's.
                server.Send(server.Connections[0], "hi", "h1");
                Assert.True(received.WaitOne(5000));
                Assert.Equal("hi", message);

                server.CloseAllConnections();
                // Without reconnect, the destroy event comes within 3 s. With reconnect, WaitOne
                // times out and returns false.
                Assert.Equal(!reconnect, destroyed.WaitOne(3000));
                // A reconnecting client stays started after the server closes the connection.
                Assert.Equal(reconnect, client.IsStarted);
                client.Stop();
                server.Stop();
                client.Dispose();
                server.Dispose();
            }
        }
    }
}
