using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;

namespace SoltaNor.Test
{
    /// <summary>
    /// Runs test cases over node types: type test cases get the type, instance test cases get a
    /// fresh instance placed in a graph of the bench's own runtime. Every result is reported
    /// through TestMessage; the last tested node stays painted in the visual test panel.
    /// </summary>
    public class TestBench : IDisposable
    {
        private readonly Runtime runtime;
        private readonly Panel panel;
        private readonly PaintSettings paintSettings = new PaintSettings();
        private readonly Editor editor;
        private readonly List<KeyValuePair<string, Action<Type>>> typeTestCases = new List<KeyValuePair<string, Action<Type>>>();
        private readonly List<KeyValuePair<string, Action<INode>>> instanceTestCases = new List<KeyValuePair<string, Action<INode>>>();

        private IGraph graph;
        private string currentTest;
        private Type currentType;
        private bool currentReported;

        public event EventHandler<TestEventArgs> TestStart;
        public event EventHandler<TestEventArgs> TestFinished;
        public event EventHandler<TestEventArgs> TestMessage;

        public TestBench(string systemPath, string workspacePath, Panel panel)
        {
            runtime = new Runtime(new DefaultConfiguration(systemPath, workspacePath), MessageBus.DefaultInstance);
            // As in the editor, the runtime's factory knows the node libraries, so nodes can be
            // restored by type name (Duplicate).
            runtime.NodeFactory.RegisterAllAvailableNodes(new string[0], new string[0], true, true);
            this.panel = panel;
            if (panel != null)
            {
                editor = new Editor(new EditorControl(), paintSettings);
                editor.Control.Dock = DockStyle.Fill;
            }
        }

        public IRuntime Runtime
        {
            get { return runtime; }
        }

        public int CountTypeTestCases
        {
            get { return typeTestCases.Count; }
        }

        public int CountInstanceTestCases
        {
            get { return instanceTestCases.Count; }
        }

        public void AddTypeTestCase(string name, Action<Type> test)
        {
            typeTestCases.Add(new KeyValuePair<string, Action<Type>>(name, test));
        }

        public void AddInstanceTestCase(string name, Action<INode> test)
        {
            instanceTestCases.Add(new KeyValuePair<string, Action<INode>>(name, test));
        }

        /// <summary>
        /// Type tests: node info and a public parameterless constructor. Instance tests: port
        /// names, painting, duplication through the persistence form, removal from the graph and
        /// adding it again.
        /// </summary>
        public void AddDefaultTestCases()
        {
            AddTypeTestCase("NodeInfo", t =>
            {
                var info = NodeInfoAttribute.FromNode(t);
                if (info == null)
                    Warning("The node type has no node info (caption, group, description).");
                else if (string.IsNullOrEmpty(info.Caption) || info.Caption.StartsWith("#"))
                    Warning("The caption of the node type is not found in its library's resources: " + info.Caption);
            });
            AddTypeTestCase("Constructor", t =>
            {
                if (t.GetConstructor(Type.EmptyTypes) == null)
                    Error("The node type has no public parameterless constructor.", null);
            });
            AddInstanceTestCase("Ports", n =>
            {
                foreach (var name in n.GetChildrenByType<InPort>().GroupBy(p => p.Name).Where(g => g.Count() > 1).Select(g => g.Key))
                    Error("Two in-ports have the name '" + name + "'.", null);
                foreach (var name in n.GetChildrenByType<OutPort>().GroupBy(p => p.Name).Where(g => g.Count() > 1).Select(g => g.Key))
                    Error("Two out-ports have the name '" + name + "'.", null);
            });
            AddInstanceTestCase("Visualization", n =>
            {
                var vis = NodeVisualization.GetFrom(n);
                vis.PosX = 16;
                vis.PosY = 16;
                if (editor != null)
                {
                    using (editor.Painter.CreateBitmap(1f, 8f, true)) { }
                    editor.Painter.Paint(true);
                }
            });
            AddInstanceTestCase("Duplicate", n =>
            {
                var copy = n.Duplicate();
                if (copy == null || copy.GetType() != n.GetType())
                    Error("The duplicate is not a node of the same type.", null);
                else
                    n.Graph.Children.Remove(copy);
            });
            AddInstanceTestCase("Remove", n =>
            {
                var g = n.Graph;
                g.Children.Remove(n);
                if (n.Graph != null)
                    Error("The node is still in its graph after removal.", null);
                // Added back, so the panel keeps showing the tested node.
                g.Children.Add(n);
            });
        }

        /// <summary>
        /// Runs all type test cases, then creates one instance and runs the instance test cases on
        /// it. A failing instance creation is an error and skips the instance test cases.
        /// </summary>
        public void Test(Type nodeType)
        {
            currentType = nodeType;
            OnEvent(TestStart, "Start", TestEventTyp.Info, nodeType.FullName, null);

            foreach (var tc in typeTestCases)
                Run(tc.Key, () => tc.Value(nodeType));

            DisposeGraph();
            graph = new Graph();
            runtime.Children.Add(graph);
            graph.AttachExtension(new GraphVisualization(paintSettings));
            var doc = new GraphDocument(graph);
            if (editor != null)
            {
                doc.Editor = editor;
                // Shown only once it has a document, since the editor paints its document.
                if (editor.Control.Parent == null)
                    panel.Controls.Add(editor.Control);
            }

            INode node = null;
            Run("Instance", () =>
            {
                node = runtime.NodeFactory.CreateNodeInstance(nodeType);
                if (node == null)
                    Error("No instance of the node type could be created.", null);
                else
                    graph.Children.Add(node);
            });
            if (node != null)
            {
                foreach (var tc in instanceTestCases)
                    Run(tc.Key, () => tc.Value(node));
            }

            OnEvent(TestFinished, "Finish", TestEventTyp.Info, nodeType.FullName, null);
            currentType = null;
        }

        /// <summary>
        /// A test case that reports nothing and throws nothing passed, which is reported as info.
        /// </summary>
        private void Run(string name, Action test)
        {
            currentTest = name;
            currentReported = false;
            try
            {
                test();
            }
            catch (Exception e)
            {
                Error(e.Message, e);
            }
            if (!currentReported)
                OnEvent(TestMessage, name, TestEventTyp.Info, "Passed.", null);
        }

        private void Warning(string message)
        {
            currentReported = true;
            OnEvent(TestMessage, currentTest, TestEventTyp.Warning, message, null);
        }

        private void Error(string message, Exception e)
        {
            currentReported = true;
            OnEvent(TestMessage, currentTest, TestEventTyp.Error, message, e);
        }

        private void OnEvent(EventHandler<TestEventArgs> handler, string testName, TestEventTyp typ, string message, Exception e)
        {
            if (handler != null)
                handler(this, new TestEventArgs(testName, currentType, typ, message, e));
        }

        private void DisposeGraph()
        {
            if (graph == null) return;
            runtime.Children.Remove(graph);
            graph.Dispose();
            graph = null;
        }

        public void Dispose()
        {
            if (editor != null && panel != null)
                panel.Controls.Remove(editor.Control);
            DisposeGraph();
            runtime.Dispose();
        }
    }
}
