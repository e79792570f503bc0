/*
 * Base for graph nodes that wrap a reflected field chosen by the user. The field comes from the
 * constructor, from the shared FieldSelector control while this node's control panel is shown, or
 * from a stored descriptor on restore; each path sets Field and then calls InitPorts. Subclasses
 * decide which fields they accept in CheckFieldInfo and set up the selector in InitSelector, and
 * the trigger input and output ports are created in Init for them to use.
 */
using System;
using System.Drawing;
using System.Reflection;
using SoltaNor.Core;
using SoltaNor.Ext.Objects;
using SoltaNor.Ext.Visual;

namespace SoltaNor.Lib.Objects
{
    public abstract class AbstractField : AbstractWrapper
    {
        /// <summary>
        /// Static, so one selector control is shared by every field node and created lazily on the
        /// first control panel.
        /// </summary>
        private static FieldSelector selector;
        protected TriggerInPort triggerIP;
        protected TriggerOutPort triggerOP;

        protected abstract void CheckFieldInfo(FieldInfo fI);

        protected abstract void InitSelector(FieldSelector selector);

        /// <summary>
        /// Gets or sets the selected field.
        /// </summary>
        protected FieldInfo Field { get; private set; }

        #region Constuctors

        protected AbstractField() { }

        protected AbstractField(FieldInfo fieldInfo)
        {
            // Here a rejected field throws out of the constructor; the selector path instead
            // traces a warning and clears the field.
            CheckFieldInfo(fieldInfo);
            Field = fieldInfo;
            InitPorts();
        }

        #endregion Constuctors

        #region AbstractWrapper overrides

        protected override void Init()
        {
            base.Init();
            triggerIP = new TriggerInPort(this);
            triggerOP = new TriggerOutPort(this);
        }

        protected override void InitControlPanel(NodeControlPanelExtension ctrlPanelExt)
        {
            if (selector == null)
            {
                selector = new FieldSelector();
                selector.Dock = System.Windows.Forms.DockStyle.Fill;
            }

            ctrlPanelExt.Control = selector;

            // Show and Hide bracket the subscription, so only the node whose panel is currently
            // shown receives FieldSelected.
            ctrlPanelExt.Show += ctrlPanelExt_Show;
            ctrlPanelExt.Hide += ctrlPanelExt_Hide;
        }

        private void ctrlPanelExt_Show(object sender, EventArgs e)
        {
            // The subclass configures the shared control before the current field is shown in it.
            InitSelector(selector);

            selector.Field = Field;
            selector.FieldSelected += Selector_FieldSelected;
        }

        private void ctrlPanelExt_Hide(object sender, EventArgs e)
        {
            selector.FieldSelected -= Selector_FieldSelected;
        }

        private void Selector_FieldSelected(object sender, EventArgs e)
        {
            FieldInfo fieldInfo = ((FieldSelector)sender).Field;
            try
            {
                // A rejected selection is traced and becomes a null Field, so the node ends up
                // with no field instead of keeping the old one.
                this.CheckFieldInfo(fieldInfo);
            }
            catch (Exception ex)
            {
                TraceWarning(427, Properties.Resources.AbstractField_InvalidFieldSelected, ex);
                fieldInfo = null;
            }

            Field = fieldInfo;
            InitPorts();
        }

        /// <summary>
        /// Called when a node should serialize its properties to a string
        /// </summary>
        /// <param name="pw">A string based property writer</param>
        /// <remarks>
        /// Don't forget to call the base class
        /// </remarks>
        public override void OnStore(Persistence.IPropertyWriter pw)
        {
            base.OnStore(pw);
            if (Field != null)
            {
                // Written with a leading newline; OnRestore passes the stored text to
                // ClrTools.FindField as read.
                pw.WriteProperty("field", "\n" + ClrTools.GetDescriptor(Field));
            }
        }

        /// <summary>
        /// Called when a node should deserialize its state from a string based property bag
        /// </summary>
        /// <param name="pr">A string property reader</param>
        /// <remarks>
        /// Don't forget to call the base class
        /// </remarks>
        public override void OnRestore(Persistence.IPropertyReader pr)
        {
            string fieldDescriptor = pr.ReadPropertyAsString("field", null);
            if (fieldDescriptor != null)
            {
                try
                {
                    // The field is assigned, the ports are rebuilt, and the shared selector, if
                    // one has been created, is set to show it.
                    Field = ClrTools.FindField(fieldDescriptor);
                    InitPorts();
                    if (selector != null)
                    {
                        selector.Field = Field;
                    }
                }
                catch (Exception e)
                {
                    // A descriptor that cannot be resolved is only traced, and Field keeps its
                    // previous value.
                    TraceWarning(428, Properties.Resources.AbstractField_FieldNotFound, e);
                }
            }
            base.OnRestore(pr);
        }

        protected override string GetTextLine1()
        {
            return Field != null ? ClrTools.GetNamespaceCaption(Field.ReflectedType.Namespace) : "";
        }

        protected override string GetTextLine2()
        {
            return Field != null ? ClrTools.GetTypeCaption(Field.ReflectedType) + "." + ClrTools.GetFieldCaption(Field) : "";
        }

        protected override Image GetInteractionSymbol1()
        {
            return AbstractWrapper.GetSymbol("Field");
        }

        #endregion AbstractWrapper overrides
    }
}
