/*
 * Adds the values on ports a and b and sends the sum on port c. When the matching extensions are
 * requested, the node lazily builds a node visualization, a control-panel animation and a text
 * view port. Each one is created at most once because of its null guard. A background thread
 * repaints the custom area every 25 ms, and each paint fills the area with a random gradient. Work
 * also appends each result to the view-port text box.
 */
using SoltaNor.Core;
using System;
using System.Drawing;
using System.Windows.Forms;
using SoltaNor.Ext.Visual;
using System.Threading;
using SoltaNor.Examples.Properties;
using SoltaNor.Persistence;

namespace SoltaNor.Examples
{
    [ResourceNodeInfoAttribute("Examples")]
    public class NExampleAddition : Node
    {
        private NodeVisualization nodeVisualization;
        private ViewPortExtension viewPortExtension;
        private NodeControlPanelExtension nodeControlPanelExtension;
        
        private TextBox textBox;
        private Animation demoAnimation;
        
        [OutPort("c")]
        public OutPortHandler<int> ResultHandler;

        [InPort("a")]
        public int ValueA { get; set; }

        [InPort("b")]
        public int ValueB { get; set; }

        public NExampleAddition()
            : base()
        {
            AttachExtension(new InPortPersistenceExt());
            // The repaint loop runs until IsDisposed becomes true. Until the visualization
            // extension exists, it only sleeps, because nodeVisualization is still null.
            RunNodeAnimation();
        }

        private void RunNodeAnimation()
        {
            Thread thd = new Thread(delegate() 
            {
                while(IsDisposed == false)
                {
                    if (nodeVisualization != null)
                        nodeVisualization.RepaintCustomArea();
                    Thread.Sleep(25);
                }
            });
            // As a background thread, it does not keep the process alive on exit.
            thd.IsBackground = true;
            thd.Start();
        }

        /// <summary>
        /// Called before an extension is used, keyed by its string id. Unknown ids fall through and
        /// nothing is initialized.
        /// </summary>
        protected override void BeforeUseExtension(string id)
        {
            switch (id)
            {
                case "DNVisual:VisualNode":
                    InitVisualization();
                    break;
                case "DNVisual:NodeControlPanel":
                    InitControlPanel();
                    break;
            }
        }

        protected override void BeforeUseExtension(Type type)
        {
            if (type == typeof(ViewPortExtension))
                InitViewPort();
        }

        private void InitVisualization()
        {
            if (nodeVisualization != null)
                return;

            // Needs the parent graph to have its "DNVisual:VisualGraph" extension already loaded,
            // since the node visualization is built on it.
            nodeVisualization = new NodeVisualization((GraphVisualization)Parent.GetLoadedExtension("DNVisual:VisualGraph"));
            nodeVisualization.ClientHeight = 32;
            nodeVisualization.ClientWidth = 64;
            nodeVisualization.CustomAreaPaint += CustomAreaPaint;
            // Ports a and b go on the left side and c on the right, matching their roles as inputs
            // and output.
            this["a"].AttachExtension(new PortVisualization(PortOrientation.LEFT, 2));
            this["b"].AttachExtension(new PortVisualization(PortOrientation.LEFT, 1));
            this["c"].AttachExtension(new PortVisualization(PortOrientation.RIGHT, 1));

            AttachExtension(nodeVisualization);
        }

        private void InitControlPanel()
        {
            if (nodeControlPanelExtension != null)
                return;

            nodeControlPanelExtension = new NodeControlPanelExtension();
            demoAnimation = new Animation();
            demoAnimation.Dock = DockStyle.Fill;
            nodeControlPanelExtension.Control = demoAnimation;
            // The animation runs only while the control panel is shown and stops when it is
            // hidden.
            nodeControlPanelExtension.Show += delegate { demoAnimation.AnimationEnabled = true; };
            nodeControlPanelExtension.Hide += delegate { demoAnimation.AnimationEnabled = false; };
            this.AttachExtension(nodeControlPanelExtension);
        }

        private void InitViewPort()
        {

            if (viewPortExtension != null)
                return;

            viewPortExtension = new ViewPortExtension("DemoView", Resources.NExampleAddition_DemoView_Title);
            textBox = new TextBox();
            textBox.Dock = DockStyle.Fill;
            textBox.Multiline = true;
            textBox.ScrollBars = ScrollBars.Both;
            textBox.WordWrap = false;
            viewPortExtension.ViewPortControl = textBox;
            this.AttachExtension(viewPortExtension);
        }

        private void CustomAreaPaint(object sender, PaintEventArgs e)
        {
           RectangleF rect = nodeVisualization.ClientRectangle;
           // The seed comes from the current millisecond, so two paints within the same
           // millisecond get the same colors. Next(255) yields 0 to 254 for each channel.
           Random rnd = new Random(DateTime.Now.Millisecond);
           Color firstColor = Color.FromArgb(rnd.Next(255), rnd.Next(255), rnd.Next(255));
           Color secondColor = Color.FromArgb(rnd.Next(255), rnd.Next(255), rnd.Next(255));
           // The gradient runs from the top-left to the bottom-right corner of the client area.
           // The brush is disposed right after the fill.
           System.Drawing.Drawing2D.LinearGradientBrush lgb = new System.Drawing.Drawing2D.LinearGradientBrush(rect.Location, new Point((int)(rect.Left + rect.Width), (int)(rect.Top + rect.Height)), firstColor, secondColor);
           e.Graphics.FillRectangle(lgb, nodeVisualization.ClientRectangle);
           lgb.Dispose();
        }

        public override void Work()
        {
            int result = ValueA + ValueB;

            Send<int>(ResultHandler, result);
            // viewPortExtension and textBox are set together in InitViewPort, so this check also
            // covers textBox. Each result adds one line to the text box through
            // ThreadHelper.SaveInvoke.
            if (viewPortExtension != null)
                ThreadHelper.SaveInvoke<string>(textBox, delegate(string text) { textBox.Text += text; }, "Ergebnis = " + result + Environment.NewLine);
            if (nodeVisualization != null)
                nodeVisualization.RepaintCustomArea();
        }

        /// <summary>
        /// Both storage hooks only defer to the base class and add no state of their own.
        /// </summary>
        public override void OnStore(IPropertyWriter pw)
        {
            base.OnStore(pw);
        }

        public override void OnRestore(IPropertyReader pr)
        {
            base.OnRestore(pr);
        }
    }
}
