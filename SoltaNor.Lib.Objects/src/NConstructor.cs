namespace SoltaNor.Lib.Objects {
    using System;
    using System.Reflection;
    using System.Drawing;
    using System.Windows.Forms;
    using SoltaNor.Core;
    using SoltaNor.Persistence;
    using SoltaNor.Model;
    using SoltaNor.Ext.Objects;
    using SoltaNor.Lib.Objects.Properties;
    using SoltaNor.Ext.Visual;

    /// <summary>
    /// Represents a construcor. Inherits from <see cref="AbstractMethodBase"/>.
    /// </summary>
    [ResourceNodeInfo("CLR")]
    public class NConstructor : AbstractMethodBase {
        /// <summary>Represents the selector which is used in the control-panel of all nodes derived from <see cref="NConstructor"/></summary>
        private static ConstructorSelector selector;

        /// <summary>
        /// Creates a node from a MemberInfo (to be used in NodeFactory)
        /// </summary>
        /// <param name="memberInfo">A MemberInfo.</param>
        /// <returns>A node that represents the given member info.</returns>
        public static NConstructor Creator(MemberInfo memberInfo) {
            // The cast throws when the member is not a ConstructorInfo.
            return new NConstructor((ConstructorInfo)memberInfo);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NConstructor"/> class that represents no method base.
        /// </summary>
        public NConstructor() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="NConstructor"/> class that represents the given constructor.
        /// </summary>
        /// <param name="constructorInfo">A ConstructorBase.</param>
        public NConstructor(ConstructorInfo constructorInfo)
            : base(constructorInfo) { }

        /// <see cref="AbstractMethodBase.CheckMethodBase"/>
        protected override void CheckMethodBase(MethodBase mI) {
            String msg;
            if (mI == null) {
                throw new ArgumentNullException("mI");
            } else if (!(mI is ConstructorInfo)) {
                throw new ArgumentException(Resources.NConstructor_CheckMethodBase_GivenMethodIsNoConstructor, "mI");
            } else if (!ClrTools.CheckConstructor((ConstructorInfo)mI, out msg)) {
                throw new ArgumentException(msg, "mI");
            }
        }

        /// <see cref="AbstractMethodBase.ReturnOutPortId"/>
        protected override String ReturnOutPortId {
            // The output of a constructor is the new object, so its port is named "instance"
            // rather than "return".
            get { return "instance"; }
        }

        /// <see cref="AbstractMethodBase.ReturnType"/>
        protected override Type ReturnType {
            // The result type is the type that declares the constructor.
            get { return Constructor == null ? null : Constructor.ReflectedType; }
        }

        /// <see cref="AbstractMethodBase.IsMethodStatic"/>
        protected override Boolean IsMethodStatic {
            // A constructor is treated as static, so the node has no instance input.
            get { return true; }
        }

        /// <summary>Gets or sets the constructor this node represents.</summary>
        private ConstructorInfo Constructor {
            // The cast assumes MethodBase only ever holds constructors, which CheckMethodBase
            // enforces.
            get { return (ConstructorInfo)MethodBase; }
            set { MethodBase = value; }
        }

        /// <see cref="AbstractWrapper.InitControlPanel"/>
        protected override void InitControlPanel(NodeControlPanelExtension ctrlPanelExt) {
            // One selector control is shared by all constructor nodes and created lazily.
            if (selector == null) {
                selector = new ConstructorSelector();
                selector.Dock = DockStyle.Fill;
            }
            ctrlPanelExt.Control = selector;
            ctrlPanelExt.Show += new EventHandler(ctrlPanelExt_Show);
            ctrlPanelExt.Hide += new EventHandler(ctrlPanelExt_Hide);
        }

        /// <summary>
        /// The event handler for ctrlPanelExt_Hide.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A System.EventArgs that contains the event data.</param>
        private void ctrlPanelExt_Hide(Object sender, EventArgs e) {
            // Detaching on hide keeps a hidden node from receiving selections made for another
            // node.
            selector.ConstructorSelected -= ConstructorSelector_ConstructorSelected;
        }

        /// <summary>
        /// The event handler for ctrlPanelExt_Show.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A System.EventArgs that contains the event data.</param>
        private void ctrlPanelExt_Show(Object sender, EventArgs e) {
            // The shared selector is refilled from this node each time its panel opens.
            selector.Constructor = this.Constructor;
            // attach listener:
            selector.ConstructorSelected += new EventHandler(ConstructorSelector_ConstructorSelected);
        }

        /// <summary>
        /// The event handler for ConstructorSelector_ConstructorSelected.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A System.EventArgs that contains the event data.</param>
        void ConstructorSelector_ConstructorSelected(Object sender, EventArgs e) {
            // Setting MethodBase is expected to revalidate the constructor and rebuild the ports
            // in the base class.
            Constructor = ((ConstructorSelector)sender).Constructor;
        }

        /// <see cref="AbstractWrapper.OnStore"/>
        public override void OnStore(IPropertyWriter pw) {
            base.OnStore(pw);
            if (Constructor != null) {
                // The descriptor is written only when a constructor is set.
                pw.WriteProperty("constructor", "\n" + ClrTools.GetDescriptor(Constructor));
            }
        }

        /// <see cref="AbstractWrapper.OnRestore"/>
        public override void OnRestore(IPropertyReader pr) {
            // A missing descriptor leaves the node empty; a descriptor that cannot be resolved is
            // traced and skipped.
            String descriptor = pr.ReadPropertyAsString("constructor", null);
            if (descriptor != null) {
                try {
                    Constructor = ClrTools.FindConstructor(descriptor);
                    if (selector != null) {
                        selector.Constructor = Constructor;
                    }
                } catch (Exception ex) {
                    TraceWarning(432, Resources.NConstructor_ConstructorNotFound, ex);
                }
            }
            // The base state is restored after the constructor, so the ports already exist.
            base.OnRestore(pr);
        }

        /// <see cref="AbstractWrapper.GetInteractionSymbol1"/>
        protected override Image GetInteractionSymbol1() {
            return AbstractWrapper.GetSymbol("Constructor");
        }

        /// <see cref="AbstractWrapper.GetTextLine2()"/>
        protected override String GetTextLine2() {
            if (MethodBase != null) {
                // The caption reads like the C# expression, for example "new Point".
                return "new " + ClrTools.GetTypeCaption(MethodBase.ReflectedType);
            } else {
                return "";
            }
        }
    }
}
