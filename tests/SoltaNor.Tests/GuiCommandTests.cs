/*
 * Tests how GUI command files are loaded for GUICore. The shipped files must yield exactly the
 * Duplicate and Isolate node commands, and Isolate is only enabled for a node that has a
 * connection. A command file that breaks the schema must be left out, while a valid file next to
 * it still loads, and the rejection must be traced through CoreTrace. Load initializes a
 * CommandLoader against a given system folder. Recorder keeps the event ids traced during the
 * load.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using SoltaNor.Core;
using SoltaNor.Ext.Gui;
using SoltaNor.WinApp;
using Xunit;

namespace SoltaNor.Tests
{
    public class GuiCommandTests
    {
        /// <summary>
        /// Keeps only the ids of traced events; plain Write and WriteLine output is dropped.
        /// </summary>
        class Recorder : TraceListener
        {
            public readonly List<int> Ids = new List<int>();
            public override void TraceEvent(TraceEventCache c, string source, TraceEventType t, int id, string message) { Ids.Add(id); }
            public override void Write(string message) { }
            public override void WriteLine(string message) { }
        }

        static CommandLoader<GUICore> Load(string systemPath)
        {
            var loader = new CommandLoader<GUICore>();
            // The system folder decides which gui files are read, and the temp path serves as
            // workspace.
            loader.Initialize(new DefaultConfiguration(systemPath, Path.GetTempPath()), null);
            return loader;
        }

        [Fact]
        public void ShippedCommandsLoadAndIsolateNeedsAConnection()
        {
            var cmds = Load(CockpitTests.SystemPath()).GetContextCommands<INode>(null).ToList();
            // Order matters: the Isolate command is taken as cmds[1] below.
            Assert.Equal(new[] { "Duplicate", "Isolate" }, cmds.Select(c => c.Caption));

            var rt = CockpitTests.NewRuntime();
            IGraph g = new Graph();
            rt.Children.Add(g);
            INode a = CockpitTests.Add(rt, g, "Numeric"), b = CockpitTests.Add(rt, g, "TextDisplay");
            var isolate = cmds[1];
            isolate.Context = b;
            // b has no connection yet, so Isolate is disabled.
            Assert.False(isolate.Enabled);
            Assert.True(((OutPort)a["value"]).TryConnect(b["value"]));
            Assert.True(isolate.Enabled);
            isolate.Execute();
            // After Execute, none of b's ports has a connection left.
            Assert.Equal(0, b.Children.Sum(p => p.ConnectionCount));
        }

        [Fact]
        public void CommandFileBreakingTheSchemaIsReportedNotLoaded()
        {
            // A fresh system folder with only a gui subfolder, so only the two files written here
            // are read.
            string sys = Path.Combine(Path.GetTempPath(), "gui-test-" + Guid.NewGuid());
            Directory.CreateDirectory(Path.Combine(sys, "gui"));
            // An Action is required.
            File.WriteAllText(Path.Combine(sys, "gui", "bad.gui.xml"),
                "<GuiExtension xmlns='http://soltanors.torriren.de/GuiExtension'>" +
                "<Command context='SoltaNor.Core.INode' caption='Bad'><Description>no action</Description></Command></GuiExtension>");
            // The shipped editor file is copied in, so the valid commands must still load beside
            // the bad file.
            File.Copy(Path.Combine(CockpitTests.SystemPath(), "gui", "editor.gui.xml"), Path.Combine(sys, "gui", "editor.gui.xml"));
            var rec = new Recorder();
            var level = CoreTrace.TraceSource.Switch.Level;
            // The level is raised to All so the report passes the switch. The saved level is
            // restored in finally.
            CoreTrace.TraceSource.Switch.Level = SourceLevels.All;
            CoreTrace.TraceSource.Listeners.Add(rec);
            try
            {
                var cmds = Load(sys).GetContextCommands<INode>(null).Select(c => c.Caption).ToList();
                Assert.Equal(new[] { "Duplicate", "Isolate" }, cmds);
                // Id of the event traced for the rejected file.
                Assert.Contains(100111, rec.Ids);
            }
            finally
            {
                CoreTrace.TraceSource.Listeners.Remove(rec);
                CoreTrace.TraceSource.Switch.Level = level;
                Directory.Delete(sys, true);
            }
        }
    }
}
