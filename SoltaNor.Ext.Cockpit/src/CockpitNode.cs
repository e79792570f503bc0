/*
 * Base visual node that ties a cockpit extension's properties to input ports: a property changed
 * while its port is unconnected is pushed into the port token and activates the node, and Work
 * copies new port tokens back into the properties. The node also paints its icon and the extension
 * name in the custom area. Subclasses supply CockpitExtension, which InitVisualization,
 * OnInitPortDefaults and Work dereference.
 */
using System;
using System.Drawing;
using SoltaNor.Ext.Cockpit.Model;
using SoltaNor.Ext.Visual;
using SoltaNor.Ext.Cockpit.Properties;
using SoltaNor.Persistence;
using SoltaNor.Core;
using SoltaNor.Model;

namespace SoltaNor.Ext.Cockpit
{
    /// <summary>
    /// Represents the base functionality for all cockpit classes.
    /// </summary>
    public abstract class CockpitNode : VisualNode
    {
        internal const float CLIENT_AREA_HEIGHT = 18.0f;
        internal const float ICO_REGION_WIDTH = 20.0f;
        private Bitmap icon;
        /// <summary>
        /// One 16x16 bitmap, shared by every cockpit node, is the default icon.
        /// </summary>
        private static readonly Bitmap cockpitIco = new Icon(Resources.ico_Cockpit, 16, 16).ToBitmap();
        /// <summary>
        /// Indicates how many cockpit nodes have been created.
        /// </summary>
        protected static long cockpitCnt = 1;

        protected CockpitNode()
            : base(true, false)
        {
            this.Icon = cockpitIco;
        }

        /// <summary>
        /// Only the properties yielded at attach time are subscribed.
        /// </summary>
        protected override void OnAttachExtension(IExtension<INode> extension, bool successful)
        {
            CockpitExtension ce = extension as CockpitExtension;
            if (ce != null)
            {
                foreach (ICockpitPropertyInstance p in ce.GetProperties())
                {
                    p.ValueChanged += new EventHandler(CockpitPropertyValueChanged);
                }
            }
        }

        protected override void OnDetachExtension(IExtension<INode> extension)
        {
            CockpitExtension ce = extension as CockpitExtension;
            if (ce != null)
            {
                foreach (ICockpitPropertyInstance p in ce.GetProperties())
                {
                    // A freshly created delegate still unsubscribes, because .NET delegates
                    // compare equal by target and method.
                    p.ValueChanged -= new EventHandler(CockpitPropertyValueChanged);
                }
            }
        }

        private void CockpitPropertyValueChanged(object sender, EventArgs e)
        {
            ICockpitPropertyInstance cpi = (ICockpitPropertyInstance)sender;

            // A connected port gets its token from the link, so the property value is pushed only
            // while it is unconnected.
            if (!cpi.IsInPortConnected)
            {
                InPort ip = cpi.PropertyInPort;
                Token ct = ip.CurrentToken;
                // The equality check breaks a loop: Work calls UpdateFromInPort, which sets Value
                // and raises ValueChanged back here, but the token already holds that value, so
                // the node is not activated again.
                if (ct.State != TokenState.Valid || !Object.Equals(ct.Value, cpi.ValueAsObject))
                {
                    ip.UpdateToken(new Token(cpi.ValueAsObject, TokenState.Valid));
                    this.Activate();
                }
            }
        }

        /// <summary>
        /// Initializes the visualization of this node.
        /// </summary>
        /// <param name="nVis">The node visualization.</param>
        protected override void InitVisualization(NodeVisualization nVis)
        {
            base.InitVisualization(nVis);

            InPort ip;
            foreach (ICockpitPropertyInstance p in this.CockpitExtension.GetProperties())
            {
                ip = p.PropertyInPort;

                // Any existing port visualization is removed first so that repeated initialization
                // does not attach a second one.
                if (ip.IsExtensionSupported("DNVisual:VisualPort"))
                    ip.DetachExtension(ip.GetExtension("DNVisual:VisualPort"));

                // Property ports sit at position 10 plus the sort index; for example, autoPublish
                // with sort index 1 lands at 11.
                ip.AttachExtension(new PortVisualization(PortOrientation.TOP, 10 + p.PropertyContext.SortIndex));
            }

            nVis.ShowName = false;
            // The 18-unit height fits the 16-pixel icon, which is drawn with a 1-unit top margin.
            nVis.ClientHeight = CLIENT_AREA_HEIGHT;
            nVis.ClientWidth = 100;
        }

        public override void OnInitPortDefaults()
        {
            base.OnInitPortDefaults();
            InPort ip;
            foreach (ICockpitPropertyInstance p in this.CockpitExtension.GetProperties())
            {
                ip = p.PropertyInPort;
                // Every property port starts with a valid token holding its default value.
                ip.UpdateToken(new Token(p.PropertyContext.DefaultValueAsObject, TokenState.Valid));
            }
        }

        public override void Work(TokenSet ts)
        {
            foreach (ICockpitPropertyInstance p in this.CockpitExtension.GetProperties())
            {
                p.UpdateFromInPort();

                // Only a new token on the "name" property triggers a repaint, since the custom
                // area shows that name.
                if (p.PropertyContext.Name.Equals("name") && p.PropertyInPort.IsCurrentTokenNew)
                    this.SafeRepaintCustomArea();
            }
        }

        protected override void PaintCustomArea(System.Drawing.Graphics g, System.Drawing.RectangleF area, IPaintProperties pp)
        {
            // The 20-unit icon region holds the 16-pixel icon drawn at offset 2, so the text
            // starts 2 units after the icon.
            RectangleF textArea = new RectangleF(area.X + ICO_REGION_WIDTH, area.Y, area.Width - ICO_REGION_WIDTH, area.Height);
            // ICO_REGION_WIDTH = 20 -- Icon width = 16 px
            g.DrawImage(this.Icon, area.X + 2, area.Y + 1, 16.0f, 16.0f);
            StringFormat sf = new StringFormat()
            {
                Alignment = StringAlignment.Near,
                LineAlignment = StringAlignment.Center,
                FormatFlags = StringFormatFlags.NoWrap,
                Trimming = StringTrimming.EllipsisCharacter
            };
            // Long names are cut with an ellipsis on one line, because wrapping is off.
            g.DrawString(this.CockpitExtension.Name.Value, pp.GetFont(ThemeFont.CustomArea), pp.GetBrush(ThemeColor.CustomAreaForeground), textArea, sf);
        }

        /// <summary>
        /// Gets or sets the icon that is used in this node.
        /// </summary>
        public Bitmap Icon
        {
            get { return this.icon; }
            // Setting the icon repaints at once, which includes the assignment in the constructor.
            set
            {
                this.icon = value;
                this.SafeRepaintCustomArea();
            }
        }

        /// <summary>
        /// The cockpit extension.
        /// </summary>
        protected abstract CockpitExtension CockpitExtension { get; }
    }
}
