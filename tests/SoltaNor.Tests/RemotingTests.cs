/*
 * Exercises the web server and the Remoting and WCF hosting against a live runtime.
 * RemotingServerFixture builds one runtime with the cockpit node library and starts the singleton
 * NancyServerContext on a free loopback port with a fixed admin password. It stops the server on
 * dispose, and xUnit hands the same fixture to every test in RemotingTests. Each test instance has
 * its own cookie jar, so a test must call LogIn before it asks for protected pages. Send and Text
 * turn error responses into ordinary ones so that status codes can be asserted. The hosted-mode
 * test instead starts a ServerContext inside a separate AppDomain whose config file declares the
 * services, then calls them over TCP and SOAP.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting.Channels;
using System.Text;
using System.Threading;
using SoltaNor.Core;
using SoltaNor.Ext.Cockpit.Model;
using SoltaNor.Ext.Remoting;
using SoltaNor.Remoting.Service;
using Xunit;

namespace SoltaNor.Tests
{
    // The editor's application context in short: scripts answer with their text, graphs are removed.
    public class RemotingAppContext : IApplicationContext
    {
        /// <summary>
        /// The last graph passed to RemoveGraph, so a test can check which graph the server asked
        /// to delete; it is null until then.
        /// </summary>
        public IGraph Removed;

        public string ExecuteScript(string script) { return "ran: " + script; }

        /// <summary>
        /// Recording comes before removal from the runtime's children, and the removal is what
        /// makes later page requests for that graph answer 404.
        /// </summary>
        public void RemoveGraph(IGraph graph) { Removed = graph; graph.Runtime.Children.Remove(graph); }
    }

    // One web server per test run (NancyServerContext is a process-wide singleton), on a free
    // localhost port, serving a runtime with the cockpit node library.
    public class RemotingServerFixture : IDisposable
    {
        public readonly Runtime Runtime;
        /// <summary>
        /// Base address with no trailing slash, so every path given to Send starts with "/".
        /// </summary>
        public readonly string Url;
        /// <summary>
        /// The same context instance handed to the server, so tests can read Removed after a
        /// DELETE.
        /// </summary>
        public readonly RemotingAppContext App = new RemotingAppContext();

        public RemotingServerFixture()
        {
            string build = CockpitTests.SystemPath();
            Runtime = new Runtime(new DefaultConfiguration(build, Path.GetTempPath()), MessageBus.DefaultInstance);
            // Registers only the cockpit library from the build's nodelibs folder, which supplies
            // the Boolean, Enum, Numeric, String, Trigger and TextDisplay nodes the tests add.
            Runtime.NodeFactory.RegisterAllAvailableNodes(new string[0], new[] { Path.Combine(build, "nodelibs", "SoltaNor.Lib.Cockpit.dll") }, false, false);
            // Must come before reading Instance.Configuration and calling StartServer, because
            // both go through the instance it creates.
            NancyServerContext.InitializeInstance(App, Runtime);
            var cfg = NancyServerContext.Instance.Configuration;
            cfg.HostName = RemoteConfiguration.DEFAULT_HOSTNAME;
            cfg.AdminName = RemoteConfiguration.DEFAULT_ADMINNAME;
            // The port has to be set before StartServer so the server binds to it.
            cfg.Port = FreePort();
            // The password that LogIn and the login test post.
            cfg.AdminPassword = "secret";
            NancyServerContext.Instance.StartServer();
            Assert.True(NancyServerContext.Instance.IsServerRunning);
            Url = "http://localhost:" + cfg.Port;
        }

        /// <summary>
        /// Binding to port 0 lets the OS pick an unused loopback port. The listener is stopped
        /// before returning, so the port is only likely to be free when it is used, not reserved.
        /// </summary>
        internal static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Stops the process-wide server once all tests of the class have run.
        /// </summary>
        public void Dispose() { NancyServerContext.Instance.StopServer(); }
    }

    public class RemotingTests : IClassFixture<RemotingServerFixture>
    {
        readonly RemotingServerFixture server;
        /// <summary>
        /// Holds the session cookie set by a successful login. It is empty for each new test
        /// instance.
        /// </summary>
        readonly CookieContainer cookies = new CookieContainer();

        public RemotingTests(RemotingServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// Redirects are not followed, so a 303 and its Location header can be asserted. A
        /// WebException that carries a response (a 4xx or 5xx) yields that response instead of
        /// throwing, while failures with no response still throw. The caller disposes the result.
        /// </summary>
        HttpWebResponse Send(string method, string path, string form = null)
        {
            var req = (HttpWebRequest)WebRequest.Create(server.Url + path);
            req.Method = method;
            req.AllowAutoRedirect = false;
            req.CookieContainer = cookies;
            if (form != null)
            {
                byte[] body = Encoding.UTF8.GetBytes(form);
                req.ContentType = "application/x-www-form-urlencoded";
                // The form body is written before GetResponse sends the request.
                using (var s = req.GetRequestStream()) s.Write(body, 0, body.Length);
            }
            try { return (HttpWebResponse)req.GetResponse(); }
            catch (WebException e) when (e.Response != null) { return (HttpWebResponse)e.Response; }
        }

        /// <summary>
        /// Formats the result as "status body". A 204 with no body gives "204 ", which is why tests
        /// use StartsWith("204 ") and why an empty display reads "200 ".
        /// </summary>
        string Text(string method, string path, string form = null)
        {
            using (var r = Send(method, path, form))
            using (var reader = new StreamReader(r.GetResponseStream()))
                return (int)r.StatusCode + " " + reader.ReadToEnd();
        }

        void LogIn()
        {
            // A 303 means the credentials were accepted and the session cookie is now in cookies.
            using (var r = Send("POST", "/login", "Username=admin&Password=secret&ReturnUrl=%2Fruntime%2F0%2Findex.html"))
                Assert.Equal(HttpStatusCode.SeeOther, r.StatusCode);
        }

        /// <summary>
        /// The graph joins the fixture's shared runtime, so graphs from earlier tests stay in it
        /// unless deleted; its Id is what page URLs use.
        /// </summary>
        IGraph NewGraph(string name)
        {
            IGraph g = new Graph();
            g.Name = name;
            server.Runtime.Children.Add(g);
            return g;
        }

        [Fact]
        public void LogInRefusesWrongPasswordAndRedirectsWithoutIt()
        {
            // Without a session cookie the page redirects to the login page, carrying the
            // requested path URL-encoded in returnUrl.
            using (var r = Send("GET", "/runtime/0/index.html"))
            {
                Assert.Equal(HttpStatusCode.SeeOther, r.StatusCode);
                Assert.Equal("/login?returnUrl=%2Fruntime%2F0%2Findex.html", r.Headers["Location"]);
            }
            Assert.Contains("name=\"Password\"", Text("GET", "/login?returnUrl=%2Fruntime%2F0%2Findex.html"));
            // A wrong password answers 200, the login page again, rather than a 303 redirect.
            Assert.StartsWith("200 ", Text("POST", "/login", "Username=admin&Password=wrong"));
            // A form without a password field never matches, even with no password configured.
            Assert.StartsWith("200 ", Text("POST", "/login", "Username=admin"));
            // No cookie at this point shows that none of the refused attempts opened a session.
            Assert.Equal(0, cookies.Count);

            using (var r = Send("POST", "/login", "Username=admin&Password=secret&ReturnUrl=%2Fruntime%2F0%2Findex.html"))
            {
                Assert.Equal(HttpStatusCode.SeeOther, r.StatusCode);
                // A successful login redirects to the decoded ReturnUrl from the form.
                Assert.Equal("/runtime/0/index.html", r.Headers["Location"]);
            }
            Assert.Contains("Runtime 0", Text("GET", "/runtime/0/index.html"));
            // After logout the same page redirects to login again, so the session cookie no longer
            // counts.
            using (var r = Send("GET", "/logout"))
                Assert.Equal(HttpStatusCode.SeeOther, r.StatusCode);
            using (var r = Send("GET", "/runtime/0/index.html"))
                Assert.Equal(HttpStatusCode.SeeOther, r.StatusCode);
        }

        [Fact]
        public void PagesShowRuntimeGraphsAndNodesAndActOnThem()
        {
            LogIn();
            IGraph g = NewGraph("WebGraph");
            INode n = CockpitTests.Add(server.Runtime, g, "Boolean");
            // Ends with "/": page names are appended to it, and the bare path is the DELETE
            // target.
            string graphPath = "/runtime/0/graph/" + g.Id + "/";

            Assert.Contains("SoltaNor.Lib.Cockpit", Text("GET", "/runtime/0/nodelibs.html"));
            Assert.Contains(">WebGraph</a>", Text("GET", "/runtime/0/graph/list.html"));
            Assert.Contains(graphPath + "node/" + n.Id + "/index.html", Text("GET", graphPath + "index.html"));
            Assert.Contains(graphPath + "image.png", Text("GET", graphPath + "image.html"));
            Assert.Contains("In-ports", Text("GET", graphPath + "node/" + n.Id + "/index.html"));
            // Only runtime 0 exists, so index 1 answers 404.
            Assert.StartsWith("404 ", Text("GET", "/runtime/1/index.html"));
            Assert.StartsWith("204 ", Text("GET", graphPath + "node/" + n.Id + "/activate"));
            // The DELETE reaches App.RemoveGraph. The next line checks that the exact graph
            // instance was passed, and the one after checks that its pages are gone.
            Assert.StartsWith("204 ", Text("DELETE", graphPath));
            Assert.Same(g, server.App.Removed);
            Assert.StartsWith("404 ", Text("GET", graphPath + "index.html"));
        }

        [Fact]
        public void CockpitControlsSetAndShowNodeValues()
        {
            LogIn();
            IGraph g = NewGraph("CockpitGraph");
            INode flag = CockpitTests.Add(server.Runtime, g, "Boolean"), choice = CockpitTests.Add(server.Runtime, g, "Enum"), num = CockpitTests.Add(server.Runtime, g, "Numeric"), text = CockpitTests.Add(server.Runtime, g, "String");
            INode trigger = CockpitTests.Add(server.Runtime, g, "Trigger"), shown = CockpitTests.Add(server.Runtime, g, "TextDisplay"), fired = CockpitTests.Add(server.Runtime, g, "TextDisplay");
            // EnumType has to be set before updates, since names like "Friday" are parsed against
            // it and an unknown name like "Someday" gives 400.
            CockpitTests.Ext<EnumCockpitExtension>(choice).EnumType = typeof(DayOfWeek);
            // Wires num into the shown display and trigger into the fired display, whose text the
            // polling loop reads.
            Assert.True(((OutPort)num["value"]).TryConnect(shown["value"]));
            Assert.True(((OutPort)trigger["value"]).TryConnect(fired["value"]));
            string cockpit = "/runtime/0/graph/" + g.Id + "/cockpit/";
            // Builds ".../cockpit/control/{CockpitControlId}/{cmd}" for a node.
            Func<INode, string, string> control = (node, cmd) => cockpit + "control/" + CockpitTests.Ext<CockpitExtension>(node).CockpitControlId + "/" + cmd;

            Assert.Contains("cockpitPath = '" + cockpit + "'", Text("GET", "/runtime/0/graph/" + g.Id + "/cockpit.html"));
            string root = Text("GET", cockpit + "root.html");
            Assert.Contains("initUI();", root);
            Assert.Contains(CockpitTests.Ext<CockpitExtension>(num).CockpitControlId + "_input", root);

            Assert.StartsWith("204 ", Text("POST", control(flag, "update"), "Checked=true"));
            Assert.True(CockpitTests.Ext<BooleanCockpitExtension>(flag).Value);
            Assert.StartsWith("204 ", Text("POST", control(choice, "update"), "NewValue=Friday"));
            Assert.Equal(DayOfWeek.Friday, (DayOfWeek)CockpitTests.Ext<EnumCockpitExtension>(choice).Value);
            Assert.StartsWith("400 ", Text("POST", control(choice, "update"), "NewValue=Someday"));
            Assert.StartsWith("204 ", Text("POST", control(text, "update"), "NewValue=hello+web"));
            Assert.Equal("hello web", CockpitTests.Ext<StringCockpitExtension>(text).Value);
            Assert.StartsWith("204 ", Text("POST", control(num, "update"), "NewValue=42.6"));
            // Posting 42.6 stores 43.0, so the numeric control's value ends up rounded; "abc" does
            // not parse and gives 400.
            Assert.Equal(43.0, CockpitTests.Ext<NumericCockpitExtension>(num).Value);
            Assert.StartsWith("400 ", Text("POST", control(num, "update"), "NewValue=abc"));
            Assert.StartsWith("204 ", Text("POST", control(trigger, "trigger"), ""));
            // A command name the control does not know answers 404.
            Assert.StartsWith("404 ", Text("POST", control(num, "unknown"), ""));

            string seen = null, firedText = null;
            // The displays are updated through the graph rather than by the request itself, so the
            // loop polls every 100 ms up to 50 times (about 5 s). It stops once shown reads "200
            // 43" and fired has a non-empty body.
            for (int i = 0; i < 50 && (seen != "200 43" || firedText == "200 "); i++)
            {
                Thread.Sleep(100);
                seen = Text("GET", control(shown, "text"));
                firedText = Text("GET", control(fired, "text"));
            }
            Assert.Equal("200 43", seen);
            Assert.NotEqual("200 ", firedText);
        }

        // The <system.runtime.remoting> and <system.serviceModel> sections of the program's config
        // file (README), with the ports as {0} and {1}.
        const string HostedConfig = @"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration>
  <system.runtime.remoting><application>
    <service><wellknown mode=""Singleton"" type=""SoltaNor.Remoting.Service.SoltaNorsServer, SoltaNor.Remoting"" objectUri=""SoltaNorsServer"" /></service>
    <channels><channel type=""System.Runtime.Remoting.Channels.Tcp.TcpChannel, System.Runtime.Remoting"" port=""{0}"" rejectRemoteRequests=""true"" /></channels>
  </application></system.runtime.remoting>
  <system.serviceModel>
    <services><service name=""SoltaNor.Ext.Remoting.SoltaNorsApp"" behaviorConfiguration=""SoltaNorsApp"">
      <endpoint address=""http://localhost:{1}/SoltaNorsApp"" binding=""basicHttpBinding"" bindingConfiguration=""SoltaNorsApp"" contract=""SoltaNor.Ext.Remoting.ISoltaNorsApp"" />
    </service></services>
    <bindings><basicHttpBinding><binding name=""SoltaNorsApp"" hostNameComparisonMode=""Exact"" /></basicHttpBinding></bindings>
    <behaviors><serviceBehaviors><behavior name=""SoltaNorsApp"" /></serviceBehaviors></behaviors>
  </system.serviceModel>
</configuration>";

        // As in control-hosted mode: a ServerContext started in a domain whose config file declares
        // the Remoting objects and the WCF service, then read by clients on localhost.
        [Fact]
        public void ServerContextOpensRemotingObjectsAndWcfService()
        {
            // One port for the Remoting TCP channel and one for the WCF HTTP endpoint. tcpPort
            // also makes the config file name distinct.
            int tcpPort = RemotingServerFixture.FreePort(), httpPort = RemotingServerFixture.FreePort();
            string config = Path.Combine(Path.GetTempPath(), "soltanor-remoting-" + tcpPort + ".config");
            // Fills {0} with the TCP port and {1} with the HTTP port of the template.
            File.WriteAllText(config, string.Format(HostedConfig, tcpPort, httpPort));
            // The new domain reads the temp file as its configuration, so the Remoting and
            // serviceModel sections apply only inside it.
            AppDomain host = AppDomain.CreateDomain("hosted", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            try
            {
                // StartServerContext is a static callback with no arguments, so the system path
                // crosses the domain boundary as domain data.
                host.SetData("system", server.Runtime.Configuration.SystemPath);
                // Runs StartServerContext inside the hosted domain, which starts the services
                // there before the client calls below.
                host.DoCallBack(StartServerContext);
                // The test project references neither System.Runtime.Remoting nor System.ServiceModel:
                // the client channel is made by name and the WCF service is called with its SOAP message.
                if (ChannelServices.GetChannel("tcp") == null)
                    ChannelServices.RegisterChannel((IChannel)Activator.CreateInstance(Type.GetType(
                        "System.Runtime.Remoting.Channels.Tcp.TcpClientChannel, System.Runtime.Remoting, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089", true)), false);
                // GetObject only builds a proxy to the well-known SoltaNorsServer; the first
                // member access makes the TCP call.
                var remote = (SoltaNorsServer)Activator.GetObject(typeof(SoltaNorsServer), "tcp://localhost:" + tcpPort + "/SoltaNorsServer");
                // The remote runtime is the one built in StartServerContext, holding the single
                // graph named "Hosted".
                Assert.Equal("Hosted", remote.Runtime.Graphs.Single().Name);
                // The hosted context is a RemotingAppContext, so the script comes back prefixed
                // with "ran: ".
                Assert.Equal("ran: remoting", remote.ApplicationContext.ExecuteScript("remoting"));
                var req = (HttpWebRequest)WebRequest.Create("http://localhost:" + httpPort + "/SoltaNorsApp");
                req.Method = "POST";
                req.ContentType = "text/xml; charset=utf-8";
                // basicHttpBinding routes on the quoted SOAPAction, built from the contract's
                // default tempuri.org namespace and the operation name.
                req.Headers["SOAPAction"] = "\"http://tempuri.org/ISoltaNorsApp/ExecuteScript\"";
                byte[] body = Encoding.UTF8.GetBytes("<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>"
                    + "<ExecuteScript xmlns=\"http://tempuri.org/\"><script>wcf</script></ExecuteScript></s:Body></s:Envelope>");
                using (var s = req.GetRequestStream()) s.Write(body, 0, body.Length);
                using (var r = new StreamReader(req.GetResponse().GetResponseStream()))
                    Assert.Contains("<ExecuteScriptResult>ran: wcf</ExecuteScriptResult>", r.ReadToEnd());
            }
            finally
            {
                // The domain is unloaded, taking its servers with it, before the config file it
                // was reading is deleted.
                AppDomain.Unload(host);
                File.Delete(config);
            }
        }

        /// <summary>
        /// Runs inside the hosted domain, so its runtime and ServerContext belong to that domain
        /// and use its config file.
        /// </summary>
        static void StartServerContext()
        {
            var rt = new Runtime(new DefaultConfiguration((string)AppDomain.CurrentDomain.GetData("system"), Path.GetTempPath()), MessageBus.DefaultInstance);
            IGraph g = new Graph();
            g.Name = "Hosted";
            rt.Children.Add(g);
            // Builds a runtime like the fixture's but without node libraries, then starts a
            // ServerContext on it.
            new ServerContext(new RemotingAppContext(), rt).StartServer();
        }
    }
}
