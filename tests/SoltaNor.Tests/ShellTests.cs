/*
 * Tests the shell extension's path handling and the NCommand node when no PowerShell runtime is
 * registered. ShellPath cases parse a provider-qualified path and check how it is split, rebuilt
 * and validated. The graph tests load the shell-command example into a runtime that registers only
 * the NCommand assembly and runs single-threaded, then round-trip it through XmlGraphStorage via
 * temp files. ShellPanelTests clicks panel buttons on a shown form and uses a timer to catch the
 * message box, because the modal box blocks PerformClick until it closes.
 */
using System;
using System.IO;
using System.Linq;
using System.Resources;
using System.Windows.Forms;
using SoltaNor.Core;
using SoltaNor.Ext.Shell;
using SoltaNor.Lib.Shell;
using SoltaNor.Persistence;
using Xunit;

namespace SoltaNor.Tests
{
    /// <summary>
    /// Provider paths, and the NCommand node and its panel without a PowerShell engine.
    /// </summary>
    public class ShellTests
    {
        [Fact]
        public void ShellPathParsesAndBuildsProviderPaths()
        {
            // Mixed '\' and '/' separators after the "Provider::drive:" prefix are accepted.
            var port = new ShellPath(@"DNRuntime::rt:\Runtime\graph/node\in");
            Assert.Equal("DNRuntime", port.Provider);
            Assert.Equal("rt", port.Drive);
            // Level counts the four segments after the drive: Runtime, graph, node, in.
            Assert.Equal(4, port.Level);
            // Separators come back normalized to backslashes, with no provider or drive.
            Assert.Equal(@"Runtime\graph\node\in", port.ProviderPath);
            Assert.Equal("in", port.GetChildName());
            Assert.Equal(@"DNRuntime::rt:\Runtime\graph\node", port.GetParentPath());
            // Keeps the first 2 provider-path segments under the given root.
            Assert.Equal(@"cfg:\Runtime\graph", port.BuildPath(@"cfg:\", 2));

            // RuntimeProvider.IsValidPath: up to the port level (index 3), no provider qualifier.
            Assert.True(new ShellPath(@"rt:\Runtime\graph\node\in").IsValid(true, false, 3));
            // Five segments go past the port level, index 3.
            Assert.False(new ShellPath(@"rt:\Runtime\graph\node\in\x").IsValid(true, false, 3));
            // The provider qualifier alone makes the otherwise valid path fail.
            Assert.False(port.IsValid(true, false, 3));

            // RuntimeProvider.MakePath and GetChildItems: a child below the root, also of a bare drive.
            ShellPath node = new ShellPath(@"rt:").AppendChild(@"Runtime\graph").AppendChild("a:b");
            // Only the provider path remains, with the two appends joined by backslashes and no
            // drive.
            Assert.Equal(@"Runtime\graph\a:b", node.Path);
            // The unqualified path MakePath hands on: the ':' in a node name names no drive.
            ShellPath again = new ShellPath(node.Path);
            // Re-parsing must not read "a:" as a drive, so the child name keeps its colon.
            Assert.False(again.IsDriveQualified);
            Assert.Equal("a:b", again.GetChildName());
            // A drive root alone has an empty provider path.
            Assert.Equal("", new ShellPath(@"rt:\").ProviderPath);
        }

        /// <summary>
        /// The examples folder is a sibling of the system path.
        /// </summary>
        static string Examples
        {
            get { return Path.Combine(Path.GetDirectoryName(CockpitTests.SystemPath()), "examples"); }
        }

        static Runtime NewRuntime()
        {
            var rt = new Runtime(new DefaultConfiguration(CockpitTests.SystemPath(), Path.GetTempPath()), MessageBus.DefaultInstance);
            // Single-threaded, so the test reads the output token right after ActivateNodes
            // without waiting.
            rt.ThreadManager.UseMultiThreading = false;
            rt.NodeFactory.RegisterAllAvailableNodes(new string[0],
                new[] { typeof(NCommand).Assembly.Location }, false, false);
            return rt;
        }

        [Fact]
        public void CommandGraphLoadsRunsAndSavesWithoutShell()
        {
            Runtime rt = NewRuntime();
            IGraph g = new XmlGraphStorage(rt, Path.Combine(Examples, "shell-command.xml")).Restore();
            // The example holds exactly one node; Single throws otherwise.
            var cmd = (NCommand)g.Children.Single();
            Assert.True(cmd.Enabled);
            Token sent = null;
            ((OutPort)cmd["output"]).Fired += (p, t) => sent = t;
            ((InPort)cmd["input"]).UpdateToken(new Token("hello"));
            g.ActivateNodes();
            // Without a command and a shell, Work runs nothing and sends no result.
            Assert.Equal(TokenState.NotSet, sent.State);

            // Disabled before storing, to show that Enabled is written and read back.
            cmd.Enabled = false;
            // A GUID name keeps temp files from clashing between runs.
            string file = Path.Combine(Path.GetTempPath(), "shell-" + Guid.NewGuid().ToString("N") + ".xml");
            new XmlGraphStorage(rt, file).Store(g);
            IGraph r = new XmlGraphStorage(rt, file).Restore();
            Assert.False(((NCommand)r.Children.Single()).Enabled);
            Assert.True(r.Children.Single()["input"].IsSuperPort);
            // A file without the Enabled property restores the node enabled, as a new node is.
            File.WriteAllText(file, File.ReadAllText(Path.Combine(Examples, "shell-command.xml")).Replace("<dn:property name=\"Enabled\">true</dn:property>", ""));
            IGraph old = new XmlGraphStorage(rt, file).Restore();
            Assert.True(((NCommand)old.Children.Single()).Enabled);
            old.Dispose();
            File.Delete(file);

            // The browser's factory builds through the creator the node library registers.
            INode dropped = new PSNodeFactory(new PSNodeDescriptor("Get-Date", "Get-Date", PSNodeTyp.Commandlet))
                .CreateNode(new CustomNodeFactoryVariation("default"));
            // The factory yields a plain NCommand with no parameters, since no shell supplies the
            // cmdlet's parameters.
            Assert.IsType<NCommand>(dropped);
            Assert.Empty(((NCommand)dropped).Parameters);
            g.Dispose();
            r.Dispose();
        }

        [Fact]
        public void SavedCommandIsNotRestoredWithoutShell()
        {
            // The example is patched to carry a saved command ahead of Enabled, so restoring it
            // must look the command up.
            string file = Path.Combine(Path.GetTempPath(), "shell-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(file, File.ReadAllText(Path.Combine(Examples, "shell-command.xml"))
                .Replace("<dn:property name=\"Enabled\">", "<dn:property name=\"command\">Get-Date</dn:property><dn:property name=\"Enabled\">"));
            // The lookup needs a registered shell runtime, so Restore throws, and the message must
            // equal the extension's resource text.
            var e = Assert.Throws<InvalidOperationException>(() => new XmlGraphStorage(NewRuntime(), file).Restore());
            File.Delete(file);
            Assert.Equal(new ResourceManager("SoltaNor.Ext.Shell.Properties.Resources", typeof(ShellPath).Assembly).GetString("ShellTools_GetCommands_NoShellRuntimeRegistered"), e.Message);
        }
    }

    /// <summary>
    /// Shares the WinForms collection so it runs apart from other tests that open forms.
    /// </summary>
    [Collection("WinForms")]
    public class ShellPanelTests
    {
        [Fact]
        public void PanelButtonsTellThatNoPowerShellRuntimeIsRegistered()
        {
            var panel = new NCommandControl { CommandNode = new NCommand() };
            using (var form = new Form())
            {
                form.Controls.Add(panel);
                form.Show();
                foreach (string button in new[] { "btnCmdlet", "btnConnect" })
                {
                    string shown = null;
                    // Snapshot of open forms, so the message box is the one form not in it.
                    var before = Application.OpenForms.Cast<Form>().ToList();
                    // A Windows Forms timer ticks on the UI thread, and the modal box's message
                    // loop keeps it ticking while PerformClick waits.
                    var timer = new Timer { Interval = 200 };
                    timer.Tick += (s, e) =>
                    {
                        Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !before.Contains(f));
                        if (box == null) return;
                        // Stopped before Close, so a later tick cannot handle another form.
                        timer.Stop();
                        shown = box.Text;
                        box.Close();
                    };
                    timer.Start();
                    ((Button)panel.Controls.Find(button, true)[0]).PerformClick();
                    timer.Dispose();
                    // The caption must be the panel's resource text for a missing PowerShell
                    // runtime.
                    Assert.Equal(new ResourceManager("SoltaNor.Lib.Shell.Properties.Resources", typeof(NCommand).Assembly).GetString("NCommandControl_NoPowerShellRuntime_Caption"), shown);
                }
            }
        }
    }
}
