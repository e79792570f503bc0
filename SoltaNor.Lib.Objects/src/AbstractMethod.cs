namespace SoltaNor.Lib.Objects {
    using System;
    using System.Reflection;
    using System.Windows.Forms;
    using SoltaNor.Core;
    using SoltaNor.Ext.Objects;
    using SoltaNor.Ext.Visual;
    using SoltaNor.Lib.Objects.Properties;
    using SoltaNor.Model;
    using SoltaNor.Persistence;

    /// <summary>
    /// Represents an abstract wrapper of a CLR method. Inherits from <see cref="AbstractMethodBase"/>.
    /// </summary>
    public abstract class AbstractMethod : AbstractMethodBase {
        /// <summary>Represents the selector which is used in the control-panel of all nodes derived from <see cref="AbstractMethod"/>.</summary>
        private static MethodSelector selector;

        /// <summary>
        /// Initializes a new instance of the <see cref="AbstractMethod"/> class that represents no method.
        /// </summary>
        protected AbstractMethod() : base() { }

        /// <summary>
        /// Constructor that creates a method-node for the given method info.
        /// </summary>
        /// <param name="methodInfo">Method info of a method-node.</param>
        protected AbstractMethod(MethodInfo methodInfo)
            : base(methodInfo) { }

        /// <see cref="AbstractMethodBase.ReturnOutPortId"/>
        protected override String ReturnOutPortId {
            // The method result is sent on the port named "return".
            get { return "return"; }
        }

        /// <see cref="AbstractMethodBase.ReturnType"/>
        protected override Type ReturnType {
            // A void method's return type is System.Void, which the base class deals with.
            get { return Method == null ? null : Method.ReturnType; }
        }

        /// <summary>Gets or sets the method this node represents.</summary>
        protected MethodInfo Method {
            // The cast assumes MethodBase holds only methods for these nodes.
            get { return (MethodInfo)MethodBase; }
            set { MethodBase = value; }
        }

        /// <see cref="AbstractWrapper.InitControlPanel"/>
        protected override void InitControlPanel(NodeControlPanelExtension ctrlPanelExt) {
            // One selector control is shared by all method nodes and created lazily.
            if (selector == null) {
                selector = new MethodSelector();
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
            // Subclasses narrow the shared selector, for example to static methods, each time it
            // is shown.
            InitSelector(selector);
            selector.Method = this.Method;
            selector.MethodSelected += new EventHandler(Selector_MethodSelected);
        }

        /// <summary>
        /// The event handler of ctrlPanelExt_Hide.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A System.EventArgs that contains the event data.</param>
        private void ctrlPanelExt_Hide(Object sender, EventArgs e) {
            // Detaching on hide keeps hidden nodes from receiving selections.
            selector.MethodSelected -= Selector_MethodSelected;
        }

        /// <summary>Initializes a selector.</summary>
        /// <param name="selector">The selector.</param>
        protected virtual void InitSelector(MethodSelector selector) { }

        /// <see cref="AbstractWrapper.OnStore"/>
        public override void OnStore(IPropertyWriter pw) {
            base.OnStore(pw);
            if (Method != null) {
                // The descriptor is written only when a method is set.
                pw.WriteProperty("method", "\n" + ClrTools.GetDescriptor(Method));
            }
        }

        /// <see cref="AbstractWrapper.OnRestore"/>
        public override void OnRestore(IPropertyReader pr) {
            String descriptor = pr.ReadPropertyAsString("method", null);
            if (descriptor != null) {
                try {
                    // A method that cannot be resolved is traced and the node stays empty instead
                    // of failing the load.
                    Method = ClrTools.FindMethod(descriptor);
                    if (selector != null) {
                        selector.Method = Method;
                    }
                } catch (Exception ex) {
                    TraceWarning(429, Resources.AbstractMethod_MethodNotFound, ex);
                }
            }
            // The base state is restored after the method, so its ports already exist.
            base.OnRestore(pr);
        }

        /// <summary>
        /// The event handler for Selector_MethodSelected.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A System.EventArgs that contains the event data.</param>
        private void Selector_MethodSelected(Object sender, EventArgs e) {
            // A null selection clears the method.
            this.Method = ((MethodSelector)sender).Method;
        }

        /// <see cref="AbstractWrapper.GetTextLine2()"/>
        protected override String GetTextLine2() {
            if (MethodBase != null) {
                // The caption combines the type caption with the method caption, joined by a dot.
                return ClrTools.GetTypeCaption(MethodBase.ReflectedType) + "." + ClrTools.GetMethodCaption(Method, true);
            } else {
                return "";
            }
        }
    }
}
