/*
 * Node that passes an incoming value on as a user-chosen type. Work forwards the value unchanged
 * when it already has that type, converts it through DataTypeTools when a conversion exists, and
 * otherwise traces a warning and emits nothing; a null headed for a value type is refused the same
 * way. The target type comes from the constructor, the shared TypeSelector, or a restored
 * descriptor, and InitPorts makes it the type the result port advertises.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using SoltaNor.Core;
using System.Reflection;
using SoltaNor.Ext.Visual;
using SoltaNor.Ext.Objects;

namespace SoltaNor.Lib.Objects
{
    [ResourceNodeInfo("CLR")]
    public class NCast : AbstractWrapper
    {
        /// <summary>
        /// Static, so one type selector control is shared by every cast node and created on the
        /// first control panel.
        /// </summary>
        private static TypeSelector selector;

        #region Data ports

        private InPort valueIp;
        private OutPort valueOp;
        private OutPortDataTypeProvider valueOpProvider;

        #endregion Data ports

        #region Constructors

        public static NCast Creator(Type typeInfo)
        {
            return new NCast(typeInfo);
        }

        /// <summary>
        /// Gets or sets the type the incoming value is cast to.
        /// </summary>
        public Type TypeInfo { get; set; }

        #endregion Constructors

        #region Constructors

        public NCast() { }

        public NCast(Type typeInfo)
        {
            TypeInfo = typeInfo;
        }

        #endregion Constructor

        #region Node overrides

        protected override void Init()
        {
            base.Init();

            // The input accepts any object, while the result port's type follows TypeInfo through
            // valueOpProvider.
            valueIp = new InPort(this, "source", new Type[] { typeof(object) });

            valueOpProvider = new OutPortDataTypeProvider();
            valueOp = new OutPort(this, "result", valueOpProvider);
        }

        public override void Work(TokenSet ts)
        {
            // With no target type, nothing is emitted, not even a not-set token.
            if (TypeInfo == null)
                return;

            Token valueToken = ts[valueIp];

            // For example, a set null input with target int is refused with a warning, while the
            // same null with target string falls through and is forwarded as null.
            if (valueToken.State != TokenState.NotSet && TypeInfo.IsValueType && valueToken.Value == null)
            {
                TraceWarning(458, Properties.Resources.NCast_NullReferenceToValueType);
                return;
            }

            if (valueToken.State == TokenState.NotSet)
            {
                // A not-set input is replaced by a new not-set token with a null value, keeping
                // its stream and index, and that token is forwarded at the end.
                valueToken = new Token(null, TokenState.NotSet, valueToken.Stream, valueToken.Index);
            }

            if (valueToken.Value != null && valueToken.State != TokenState.NotSet)
            {
                Type st = valueToken.Value.GetType();

                // need implicit cast
                if (!TypeInfo.IsAssignableFrom(st))
                {
                    // For example, a boxed int is not assignable to long; if DataTypeTools reports
                    // a conversion for such a pair, the converted value is emitted with the
                    // input's state, stream and index.
                    if (DataTypeTools.IsAssignableWithConversion(TypeInfo, st))
                    {
                        var casted = DataTypeTools.DoConversion(valueToken.Value, TypeInfo);
                        valueOp.UpdateToken(casted, valueToken.State, valueToken.Stream, valueToken.Index);
                        return;
                    }
                    else
                    {
                        TraceWarning(459, Properties.Resources.NCast_TypeCastImpossible, FullTypeName(st), FullTypeName(TypeInfo));
                        return;
                    }
                }
            }

            // Forwards the token as it is: assignable values, nulls for reference types and
            // not-set tokens.
            valueOp.UpdateToken(valueToken);
        }

        private static string FullTypeName(Type type)
        {
            return ClrTools.GetNamespaceCaption(type.Namespace) + "." + ClrTools.GetTypeCaption(type, true);
        }

        protected override void InitPorts()
        {
            // The result port advertises the chosen type, or no type when TypeInfo is null.
            valueOpProvider.SupportedDataType = TypeInfo;
            UpdateVisualization();
        }

        protected override void InitControlPanel(NodeControlPanelExtension ctrlPanelExt)
        {
            if (selector == null)
            {
                selector = new TypeSelector();
                selector.Dock = System.Windows.Forms.DockStyle.Fill;
            }

            ctrlPanelExt.Control = selector;

            // Show and Hide bracket the subscription, so only the node whose panel is shown
            // receives TypeSelected.
            ctrlPanelExt.Show += ctrlPanelExt_Show;
            ctrlPanelExt.Hide += ctrlPanelExt_Hide;
        }

        private void ctrlPanelExt_Show(object sender, EventArgs e)
        {
            selector.Type = TypeInfo;
            selector.TypeSelected += Selector_TypeSelected;
        }

        private void ctrlPanelExt_Hide(object sender, EventArgs e)
        {
            selector.TypeSelected -= Selector_TypeSelected;
        }

        private void Selector_TypeSelected(object sender, EventArgs e)
        {
            // Any selected type is taken as it is, and the ports are rebuilt at once.
            this.TypeInfo = ((TypeSelector)sender).Type;
            this.InitPorts();
        }

        /// <summary>
        /// Called when a node should serialize its properties to a string
        /// </summary>
        /// <param name="pw">A string based property writer</param>
        /// <remarks>
        /// Don't forget to call the base class
        /// </remarks>
        public override void OnStore(SoltaNor.Persistence.IPropertyWriter pw)
        {
            base.OnStore(pw);
            if (TypeInfo != null)
            {
                pw.WriteProperty("type", ClrTools.GetDescriptor(TypeInfo));
            }
        }

        /// <summary>
        /// Called when a node should deserialize its state from a string based property bag
        /// </summary>
        /// <param name="pr">A string property reader</param>
        /// <remarks>
        /// Don't forget to call the base class
        /// </remarks>
        public override void OnRestore(SoltaNor.Persistence.IPropertyReader pr)
        {
            string typeDescriptor = pr.ReadPropertyAsString("type", null);
            if (typeDescriptor != null)
            {
                try
                {
                    // The type is applied and the ports are rebuilt before base.OnRestore runs; a
                    // descriptor that cannot be resolved is traced and TypeInfo keeps its previous
                    // value.
                    TypeInfo = ClrTools.FindType(typeDescriptor);
                    InitPorts();
                    if (selector != null)
                    {
                        selector.Type = TypeInfo;
                    }
                }
                catch (Exception e)
                {
                    TraceWarning(457, Properties.Resources.NCast_TypeNotFound, e);
                }
            }
            base.OnRestore(pr);
        }

        protected override string GetTextLine1()
        {
            return TypeInfo != null ? ClrTools.GetNamespaceCaption(TypeInfo.Namespace) : "";
        }

        protected override string GetTextLine2()
        {
            return TypeInfo != null ? ClrTools.GetTypeCaption(TypeInfo) : "";
        }

        #endregion Node overrides
    }
}
