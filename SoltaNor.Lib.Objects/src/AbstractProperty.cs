namespace SoltaNor.Lib.Objects {
    using System;
    using System.Drawing;
    using System.Reflection;
    using System.Windows.Forms;
    using SoltaNor.Core;
    using SoltaNor.Ext.Objects;
    using SoltaNor.Ext.Visual;
    using SoltaNor.Lib.Objects.Properties;
    using SoltaNor.Model;
    using SoltaNor.Persistence;

    /// <summary>
    /// Represents an abstract wrapper of a CLR property.
    /// </summary>
    public abstract class AbstractProperty : AbstractWrapper {
        /// <summary>Represents the selector which is used in the control-panel of all nodes derived from <see cref="AbstractProperty"/>.</summary>
        private static PropertySelector selector;

        /// <summary>Contains an empty object array. Might be useful when calling a method via reflection and the method is parameterless.</summary>
        protected static readonly Object[] EMPTY_OBJECT_ARRAY = new Object[0];

        /// <summary>Represents the trigger in-port.</summary>
        protected TriggerInPort triggerIP;
        /// <summary>Represents the trigger out-port.</summary>
        protected TriggerOutPort triggerOP;

        /// <summary>Gets the property info this node represents.</summary>
        protected PropertyInfo Property { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AbstractProperty"/> class that represents no property.
        /// </summary>
        protected AbstractProperty() : base() { }

        /// <summary>
        /// Constructor that creates a property-node for the given property info.
        /// </summary>
        /// <param name="propertyInfo">Property info of a property-node.</param>
        protected AbstractProperty(PropertyInfo propertyInfo) {
            // The property is checked before it is stored, so an invalid property throws from the
            // constructor and is never kept.
            CheckPropertyInfo(propertyInfo);
            Property = propertyInfo;
            // The ports are retyped for the new property right away.
            InitPorts();
        }

        /// <summary>
        /// Checks whether the given property info can be represented be this node.
        /// </summary>
        /// <param name="pI">A property info to check.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="pI"/> is null.</exception>
        /// <exception cref="System.Exception">Any other cases, e.g. if <paramref name="pI"/> is not correct/well-formed.</exception>
        protected abstract void CheckPropertyInfo(PropertyInfo pI);

        /// <see cref="AbstractWrapper.Init"/>
        protected override void Init() {
            base.Init();
            triggerIP = new TriggerInPort(this);
            triggerOP = new TriggerOutPort(this);
        }

        /// <see cref="AbstractWrapper.InitControlPanel"/>
        protected override void InitControlPanel(NodeControlPanelExtension ctrlPanelExt) {
            // One selector control is shared by all property nodes and is created lazily on first
            // use.
            if (selector == null) {
                selector = new PropertySelector();
                selector.Dock = DockStyle.Fill;
            }
            ctrlPanelExt.Control = selector;
            ctrlPanelExt.Show += new EventHandler(ctrlPanelExt_Show);
            ctrlPanelExt.Hide += new EventHandler(ctrlPanelExt_Hide);
        }

        /// <summary>
        /// The event handler of ctrlPanelExt_Show.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A System.EventArgs that contains the event data.</param>
        private void ctrlPanelExt_Show(Object sender, EventArgs e) {
            // Because the selector is shared, it is reconfigured and refilled from this node each
            // time the panel is shown.
            InitSelector(selector);
            selector.Property = this.Property;
            // The handler is attached on show and detached on hide, so only the node whose panel
            // is visible reacts to a selection.
            selector.PropertySelected += new EventHandler(Selector_PropertySelected);
        }

        /// <see cref="AbstractProperty.InitSelector"/>
        protected abstract void InitSelector(PropertySelector selector);

        /// <summary>
        /// The event handler of ctrlPanelExt_Hide.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A System.EventArgs that contains the event data.</param>
        private void ctrlPanelExt_Hide(Object sender, EventArgs e) {
            selector.PropertySelected -= Selector_PropertySelected;
        }

        /// <summary>
        /// The event handler for Selector_PropertySelected.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A System.EventArgs that contains the event data.</param>
        private void Selector_PropertySelected(Object sender, EventArgs e) {
            PropertyInfo pI = ((PropertySelector)sender).Property;
            if (pI != null) {
                try {
                    // An invalid choice is traced and turned into no property rather than being
                    // rejected, so the ports are cleared.
                    CheckPropertyInfo(pI);
                } catch (Exception ex) {
                    TraceWarning(430, Resources.AbstractProperty_InvalidPropertySelected, ex);
                    pI = null;
                }
            }
            // A null selection also clears the property and untypes the ports.
            Property = pI;
            InitPorts();
        }


        /// <see cref="AbstractWrapper.OnStore"/>
        public override void OnStore(IPropertyWriter pw) {
            base.OnStore(pw);
            if (Property != null) {
                // The descriptor is stored after a newline; it is written only when a property is
                // set, so restoring a node without one finds nothing.
                pw.WriteProperty("property", "\n" + ClrTools.GetDescriptor(Property));
            }
        }

        /// <see cref="AbstractWrapper.OnRestore"/>
        public override void OnRestore(IPropertyReader pr) {
            // The property is restored before the base state, so the ports exist with their types
            // when the base data is read.
            String descriptor = pr.ReadPropertyAsString("property", null);
            if (descriptor != null) {
                try {
                    Property = ClrTools.FindProperty(descriptor);
                    InitPorts();
                    // The shared selector is updated only when it was already created.
                    if (selector != null) {
                        selector.Property = Property;
                    }
                } catch (Exception ex) {
                    TraceWarning(431, Resources.AbstractProperty_PropertryNotFound, ex);
                }
            }
            base.OnRestore(pr);
        }

        /// <see cref="AbstractWrapper.GetTextLine1()"/>
        protected override String GetTextLine1() {
            if (Property != null) {
                return ClrTools.GetNamespaceCaption(Property.ReflectedType.Namespace);
            } else {
                return "";
            }
        }

        /// <see cref="AbstractWrapper.GetTextLine2()"/>
        protected override String GetTextLine2() {
            if (Property != null) {
                return ClrTools.GetTypeCaption(Property.ReflectedType) + "." + ClrTools.GetPropertyCaption(Property, true);
            } else {
                return "";
            }
        }

        /// <see cref="AbstractWrapper.GetInteractionSymbol1"/>
        protected override Image GetInteractionSymbol1() {
            return AbstractWrapper.GetSymbol("Properties");
        }
    }
}
