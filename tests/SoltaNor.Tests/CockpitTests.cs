using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using SoltaNor.Core;
using SoltaNor.Ext.Cockpit;
using SoltaNor.Ext.Cockpit.Model;
using Xunit;

namespace SoltaNor.Tests
{
    public class CockpitTests
    {
        // The view contract of 011/007 views: a view registers itself in the element's Views.
        class View : ICockpitControlView
        {
            public View(string id, CockpitExtension ext) { CockpitId = id; Extension = ext; ext.Views.Add(id, this); }
            public string CockpitId { get; private set; }
            public CockpitExtension Extension { get; private set; }
        }

        class TestCockpit : CockpitBase<View>
        {
            public TestCockpit(IGraph g) : base("Test:Cockpit", g) { }
            protected override CockpitBase<View> CreateCockpit(IGraph graph, string title) { return new TestCockpit(graph); }
            protected override View CreateControlView(CockpitExtension ce) { return new View(Id, ce); }
        }

        // The repository's build/ folder (the system folder), found upwards from the test assembly.
        internal static string SystemPath()
        {
            var d = new DirectoryInfo(Path.GetDirectoryName(new Uri(typeof(CockpitTests).Assembly.CodeBase).LocalPath));
            while (!Directory.Exists(Path.Combine(d.FullName, "build", "nodelibs"))) d = d.Parent;
            return Path.Combine(d.FullName, "build");
        }

        // A runtime whose node factory registers the cockpit node library from build/nodelibs.
        internal static Runtime NewRuntime()
        {
            var rt = new Runtime(new DefaultConfiguration(SystemPath(), Path.GetTempPath()), MessageBus.DefaultInstance);
            rt.NodeFactory.RegisterAllAvailableNodes(new string[0],
                new[] { Path.Combine(SystemPath(), "nodelibs", "SoltaNor.Lib.Cockpit.dll") }, false, false);
            return rt;
        }

        internal static INode Add(Runtime rt, IGraph g, string kind)
        {
            INode n = rt.NodeFactory.LoadNode("SoltaNor.Lib.Cockpit.NCockpit" + kind);
            g.Children.Add(n);
            return n;
        }

        internal static T Ext<T>(INode n) where T : CockpitExtension
        {
            return (T)n.GetExtension(CockpitExtension.ExtensionName);
        }

        [Fact]
        public void CockpitShowsElementsAndCarriesValues()
        {
            var rt = NewRuntime();
            IGraph g = new Graph();
            rt.Children.Add(g);
            INode num = Add(rt, g, "Numeric");
            INode flag = Add(rt, g, "Boolean");
            Ext<BooleanCockpitExtension>(flag).SortIndex.Value = 1;
            var cockpit = new TestCockpit(g);
            var added = new List<View>();
            cockpit.CockpitControlAdded += (s, e) => added.Add(e.View);
            INode disp = Add(rt, g, "TextDisplay");

            Assert.Equal(3, cockpit.ControlViews.Count());
            Assert.Single(added);
            Assert.IsType<TextDisplayCockpitExtension>(added[0].Extension);
            // Views found at construction are re-sorted when their SortIndex changes.
            Ext<NumericCockpitExtension>(num).SortIndex.Value = 2;
            Assert.Equal(new[] { disp, flag, num }.Select(Ext<CockpitExtension>), cockpit.ControlViews.Select(v => v.Extension));

            var shown = new ManualResetEvent(false);
            Ext<TextDisplayCockpitExtension>(disp).NewValue += (s, e) => shown.Set();
            Assert.True(((OutPort)num["value"]).TryConnect(disp["value"]));

            Ext<NumericCockpitExtension>(num).UpdateValue(42);
            Assert.True(shown.WaitOne(5000));
            Assert.Equal(42.0, ((OutPort)num["value"]).ReadCopy.Value);
            Assert.Equal("42", Ext<TextDisplayCockpitExtension>(disp).StringValue);

            Ext<BooleanCockpitExtension>(flag).UpdateValue(true);
            for (int i = 0; i < 50 && !Equals(((OutPort)flag["value"]).ReadCopy.Value, true); i++) Thread.Sleep(100);
            Assert.Equal(true, ((OutPort)flag["value"]).ReadCopy.Value);
            cockpit.Dispose();
            // A disposed cockpit no longer follows the graph.
            Add(rt, g, "Boolean");
            Assert.Single(added);
        }

        [Fact]
        public void CockpitPropertiesAreStoredAndRestored()
        {
            var rt = NewRuntime();
            IGraph g = new Graph();
            rt.Children.Add(g);
            var ext = Ext<NumericCockpitExtension>(Add(rt, g, "Numeric"));
            ext.Name.Value = "Speed";
            ext.Max.Value = 10;
            ext.Style.Value = NumericStyle.Textbox;
            ext.UpdateValue(3);
            string file = Path.Combine(Path.GetTempPath(), "cockpit-test-" + Guid.NewGuid() + ".xml");
            try
            {
                new XmlGraphStorage(rt, file).Store(g);
                IGraph g2 = XmlGraphStorage.Restore(rt, file);
                Assert.NotNull(g2);
                var ext2 = Ext<NumericCockpitExtension>(g2.Children.Single());
                Assert.Equal("Speed", ext2.Name.Value);
                Assert.Equal(10.0, ext2.Max.Value);
                Assert.Equal(NumericStyle.Textbox, ext2.Style.Value);
                Assert.Equal(3.0, ext2.Value);
            }
            finally { File.Delete(file); }
        }
    }
}
