/*
 * Tests the node test bench, the help viewer, the template folder reader and the cockpit WinForms
 * controls against the built repository tree. RepoPath walks up from the test assembly to the
 * folder that holds SoltaNor.WinApp, and every test that reads build output or examples starts
 * from it. RunBench runs a TestBench over build with its default cases and collects every
 * TestMessage it raises, so the tests count and classify those messages. The help test sets the
 * program's static AppContext by reflection before it builds HelpControl, and clears it again in
 * finally. The cockpit test attaches each control to a fresh extension through Attach, drives one
 * side and checks the other.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SoltaNor.Core;
using SoltaNor.Ext.Cockpit.Model;
using SoltaNor.Test;
using SoltaNor.WinApp;
using SoltaNor.WinApp.Cockpit;
using Xunit;

namespace SoltaNor.Tests
{
    // Editor tools of 011: test bench, templates, cockpit controls.
    // The control tests create WinForms controls and need DISPLAY (Xvfb).
    public class EditorToolsTests
    {
        private static string RepoPath()
        {
            // CodeBase is a URI, so LocalPath turns it into a file path. The walk up then stops at
            // the first ancestor that contains a SoltaNor.WinApp folder.
            var d = new DirectoryInfo(Path.GetDirectoryName(new Uri(typeof(EditorToolsTests).Assembly.CodeBase).LocalPath));
            while (!Directory.Exists(Path.Combine(d.FullName, "SoltaNor.WinApp"))) d = d.Parent;
            return d.FullName;
        }

        // The node type is taken from the bench's own node factory (build/nodelibs) when given
        // by name, so the duplicate made through that factory has the same type.
        private static List<TestEventArgs> RunBench(Type nodeType, string nodeTypeName = null)
        {
            // Messages are kept in the order the bench raises them, and the list outlives the
            // disposed bench.
            var messages = new List<TestEventArgs>();
            using (var bench = new TestBench(Path.Combine(RepoPath(), "build"), Path.GetTempPath(), null))
            {
                // The handler is subscribed before the cases are added and run, so no message of
                // the run is missed.
                bench.TestMessage += (s, e) => messages.Add(e);
                // The message counts asserted below (7 for a good node, 3 for a broken one) rest
                // on this default set of cases.
                bench.AddDefaultTestCases();
                // With no type given, the wrapper is found by full name. First throws if the
                // loaded libraries have no such node.
                bench.Test(nodeType ?? bench.Runtime.NodeFactory.NodeTypeWrappers.First(w => w.Type.FullName == nodeTypeName).Type);
            }
            return messages;
        }

        [Fact]
        public void TestBenchPassesEveryCaseOfAnExampleNode()
        {
            var messages = RunBench(null, "SoltaNor.Examples.NTripleProduct");
            // 2 type cases, the instance creation and 4 instance cases, all passed.
            Assert.Equal(7, messages.Count);
            // A single non-Info message would mean a failed case, so all seven Info messages mean
            // that every case passed.
            Assert.All(messages, m => Assert.Equal(TestEventTyp.Info, m.EventType));
            Assert.All(messages, m => Assert.Equal("SoltaNor.Examples.NTripleProduct", m.NodeType.FullName));
        }

        /// <summary>
        /// The node has no node info and only a constructor that takes an int, so the bench can
        /// find neither of them.
        /// </summary>
        public class NodeWithoutInfoAndConstructor : Node
        {
            /// <summary>
            /// Declaring this constructor removes the implicit parameterless one, which is what the
            /// Constructor case looks for.
            /// </summary>
            public NodeWithoutInfoAndConstructor(int unused) { }
            public override void Work() { }
        }

        [Fact]
        public void TestBenchReportsMissingNodeInfoAndConstructor()
        {
            var messages = RunBench(typeof(NodeWithoutInfoAndConstructor));
            // A missing NodeInfo counts only as a warning, while the missing constructor is an
            // error.
            Assert.Equal(TestEventTyp.Warning, messages.Single(m => m.TestName == "NodeInfo").EventType);
            Assert.Equal(TestEventTyp.Error, messages.Single(m => m.TestName == "Constructor").EventType);
            // Without an instance the instance cases are skipped.
            Assert.Equal(TestEventTyp.Error, messages.Single(m => m.TestName == "Instance").EventType);
            // Exactly three messages: NodeInfo, Constructor and the skipped Instance. No instance
            // case ran.
            Assert.Equal(3, messages.Count);
        }

        // The help viewer (-h) lists the shipped help's node libraries, groups and node pages.
        [Fact]
        public void HelpViewerListsTheShippedNodeLibraries()
        {
            // The WinApp types used here are reached through the assembly that holds GUICore, by
            // name and with non-public flags.
            var asm = typeof(GUICore).Assembly;
            var any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            // The positional values go to a non-public StartupSettings constructor: the build
            // path, the temp path, then flags and two nulls in the order that constructor declares
            // them.
            var ss = Activator.CreateInstance(asm.GetType("SoltaNor.WinApp.StartupSettings"), any, null, new object[] {
                Path.Combine(RepoPath(), "build"), Path.GetTempPath(), true, true, false, false, false, false, null, null }, null);
            // AppContext is a static property of Program. It is set before HelpControl is created,
            // and finally resets it to null so that later tests do not see this context.
            var appContext = asm.GetType("SoltaNor.WinApp.Program").GetProperty("AppContext", any);
            appContext.SetValue(null, Activator.CreateInstance(asm.GetType("SoltaNor.WinApp.ApplicationContext"), any, null, new[] { ss }, null));
            try
            {
                using (var help = (Control)Activator.CreateInstance(asm.GetType("SoltaNor.WinApp.HelpControl"), true))
                {
                    // treeContent is a private field of the control, read by reflection.
                    var tree = (TreeView)help.GetType().GetField("treeContent", any).GetValue(help);
                    // Nodes[3] is the fourth top-level entry. Single throws unless exactly one
                    // child of it is named Examples.
                    TreeNode examples = tree.Nodes[3].Nodes.Cast<TreeNode>().Single(n => n.Text == "Examples");
                    // Group order matters: Examples comes before Benchmark.
                    Assert.Equal(new[] { "Examples", "Benchmark" }, examples.Nodes.Cast<TreeNode>().Select(n => n.Text));
                    Assert.Equal(2, examples.Nodes[0].Nodes.Count);
                    // A node page's Name holds its file path. The path is also the failure
                    // message, so a missing file is named in the report.
                    Assert.True(File.Exists(examples.Nodes[0].Nodes[0].Name), examples.Nodes[0].Nodes[0].Name);
                }
            }
            finally
            {
                appContext.SetValue(null, null);
            }
        }

        [Fact]
        public void TemplateNodeReadsGraphNameAndFlagsOtherFiles()
        {
            // A GUID-named folder keeps parallel or repeated runs apart.
            var dir = Path.Combine(Path.GetTempPath(), "templates-" + Guid.NewGuid());
            Directory.CreateDirectory(dir);
            try
            {
                // a.xml is a copy of the example cockpit graph, and b.xml is an XML file that is
                // not a graph.
                File.Copy(Path.Combine(RepoPath(), "examples", "cockpit.xml"), Path.Combine(dir, "a.xml"));
                File.WriteAllText(Path.Combine(dir, "b.xml"), "<other/>");
                var folder = new TemplateLibrary.FolderNode("T", dir);
                var t = folder.Templates.ToList();
                // The templates come out in file order. a.xml is named by the graph name read from
                // its content, while b.xml keeps its file name and is marked with " *".
                Assert.Equal("Cockpit example", t[0].Name);
                Assert.Equal("b *", t[1].Name);
            }
            finally
            {
                // The delete is recursive, so the folder goes even when the asserts fail.
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Searches depth first. Direct children of type T win, then each child subtree is searched
        /// in order. Returns null when there is no match.
        /// </summary>
        private static T Find<T>(Control c) where T : Control
        {
            return c.Controls.OfType<T>().FirstOrDefault() ?? c.Controls.Cast<Control>().Select(Find<T>).FirstOrDefault(x => x != null);
        }

        // WinFormsCockpit gives each control its cockpit id (an internal setter) before the element.
        private static T Attach<T>(T ctl, CockpitExtension ext) where T : BaseCockpitControl
        {
            // PropertyInfo.SetValue also reaches a non-public setter. The id is set before
            // Extension, in the same order WinFormsCockpit uses.
            typeof(BaseCockpitControl).GetProperty("CockpitId").SetValue(ctl, "EditorToolsTests");
            // Assigning Extension is what binds the control to its element.
            ctl.Extension = ext;
            return ctl;
        }

        // Each input control sends what is set in it to its element, which publishes it to the
        // node; each display shows what its node publishes.
        [Fact]
        public void CockpitControlsReachTheirElements()
        {
            // Collects the values published by the boolean and the trigger extensions, in publish
            // order.
            var published = new List<object>();

            var boolExt = new BooleanCockpitExtension();
            boolExt.ValuePublishing += (s, e) => published.Add(e.NewValue);
            var boolCtl = Attach(new BooleanControl(), boolExt);
            // Checking the box is the user side; the extension's Value must follow it.
            Find<CheckBox>(boolCtl).Checked = true;
            Assert.True(boolExt.Value);

            var triggerExt = new TriggerCockpitExtension();
            triggerExt.ValuePublishing += (s, e) => published.Add(e.NewValue);
            var triggerCtl = Attach(new TriggerControl(), triggerExt);
            // PerformClick raises Click as a user click would.
            Find<Button>(triggerCtl).PerformClick();
            // The exact list shows that the checkbox published true once and the click published
            // ControlTrigger.Instance once.
            Assert.Equal(new object[] { true, ControlTrigger.Instance }, published);

            var enumExt = new EnumCockpitExtension();
            var enumCtl = Attach(new EnumControl(), enumExt);
            // EnumType is set after the control is attached, so the control must react to the
            // change. DayOfWeek has 7 names.
            enumExt.EnumType = typeof(DayOfWeek);
            var combo = Find<ComboBox>(enumCtl);
            Assert.Equal(7, combo.Items.Count);
            // The item is selected by its name string, and the extension receives the enum value.
            combo.SelectedItem = "Friday";
            Assert.Equal(DayOfWeek.Friday, enumExt.Value);

            var stringExt = new StringCockpitExtension();
            var stringCtl = Attach(new StringControl(), stringExt);
            // This is the reverse direction: a value set on the extension must appear in the text
            // box.
            stringExt.UpdateValue("abc");
            Assert.Equal("abc", Find<TextBox>(stringCtl).Text);

            var textExt = new TextDisplayCockpitExtension();
            // With "{0} m/s", a published 42 is shown as "42 m/s".
            textExt.FormatString.Value = "{0} m/s";
            var textCtl = Attach(new TextDisplayControl(), textExt);
            textExt.PublishNewValue(42);
            Assert.Equal("42 m/s", Find<TextBox>(textCtl).Text);

            var imageExt = new ImageDisplayCockpitExtension();
            var imageCtl = Attach(new ImageDisplayControl(), imageExt);
            using (var bmp = new Bitmap(8, 4))
                imageExt.PublishNewValue(bmp);
            // Only the size is compared: the 8 by 4 bitmap must come out as an 8 by 4 image.
            Assert.Equal(new Size(8, 4), Find<PictureBox>(imageCtl).Image.Size);

            // A slider keeps its value when the decimal places change, and detaches without error.
            var numExt = new NumericCockpitExtension();
            // The value 5 is set before the control exists, so attaching must pick it up.
            numExt.UpdateValue(5);
            var numCtl = Attach(new NumericControl(), numExt);
            // With one decimal place, the track bar works in tenths: 5 becomes 5 × 10^1 = 50 on
            // the bar, while the extension still holds 5.
            numExt.DecimalPlaces.Value = 1;
            Assert.Equal(50, Find<TrackBar>(numCtl).Value);
            Assert.Equal(5, numExt.Value);
            // Detaching by assigning null must not throw.
            numCtl.Extension = null;
        }
    }
}
