namespace SoltaNor.Lib.Objects {
    using System;
    using System.Reflection;
    using System.Drawing;
    using SoltaNor.Core;
    using SoltaNor.Persistence;
    using SoltaNor.Ext.Objects;
    using SoltaNor.Lib.Objects.Properties;

    /// <summary>
    /// Represents a static field.
    /// </summary>
    [ResourceNodeInfo("CLR")]
    public class NStaticWrite : AbstractField {
        private InPortSingleDataTypeProvider valueTypeProvider;
        private InPort valueIP;

        /// <summary>
        /// Creates a node from a MemberInfo (to be used in NodeFactory)
        /// </summary>
        /// <param name="memberInfo">A MemberInfo.</param>
        /// <returns>A node that represents the given member info.</returns>
        public static NStaticWrite Creator(MemberInfo memberInfo) {
            // The cast throws when the member is not a FieldInfo.
            return new NStaticWrite((FieldInfo)memberInfo);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NStaticWrite"/> class that represents no update-static-field.
        /// </summary>
        public NStaticWrite() { }

        /// <summary>
        /// Constructor that creates an update-static-field for the given field info.
        /// </summary>
        /// <param name="fieldInfo">Field info of an update-static-field.</param>
        public NStaticWrite(FieldInfo fieldInfo) : base(fieldInfo) { }

        /// <see cref="AbstractWrapper.Init"/>
        protected override void Init() {
            base.Init();
            AttachExtension(valueTypeProvider = new InPortSingleDataTypeProvider());
            valueIP = new InPort(this, "value", valueTypeProvider);
        }

        /// <see cref="AbstractField.CheckFieldInfo"/>
        protected override void CheckFieldInfo(FieldInfo fI) {
            String msg;
            if (fI == null) {
                throw new ArgumentNullException("fI");
            } else if (!ClrTools.CheckField(fI, true/*staticCheck*/, true/*writableCheck*/, out msg)) {
                throw new ArgumentException(msg, "fI");
            }
        }

        /// <see cref="AbstractField.InitPorts"/>
        protected override void InitPorts() {
            // Only the value port is typed; a static write has no instance port.
            valueTypeProvider.SupportedDataType = Field != null ? Field.FieldType : null;
            UpdateVisualization();
        }

        /// <see cref="AbstractField.InitSelector"/>
        protected override void InitSelector(FieldSelector selector) {
            selector.MustBeStatic = true;
            selector.Writeable = true;
        }

        /// <see cref="AbstractWrapper.Work"/>
        public override void Work(TokenSet ts) {
            if (Field == null) {
                return;
            }

            if (!triggerIP.IsWorkingAllowed) {
                return;
            }

            Token value = ts[valueIP];
            // An ignored value token means nothing is written and the trigger does not fire.
            if (value.State != TokenState.NotSet) {
                try {
                    // The target is null because the field is static.
                    Field.SetValue(null, value.Value);
                    // The trigger fires only after a successful write.
                    triggerOP.Trigger(ts);
                } catch (TargetInvocationException) {
                    /* method triggered an exception. but we catch them to allow dataflow processing. */
                } catch (Exception ex) {
                    TraceWarning(444, Resources.NStaticWrite_WritingStaticFieldFailed, ex);
                }
            }
        }

        /// <see cref="AbstractWrapper.GetInteractionSymbol1"/>
        protected override Image GetInteractionSymbol1() {
            return AbstractWrapper.GetSymbol("Field_Static");
        }

        /// <see cref="AbstractWrapper.GetInteractionSymbol2"/>
        protected override Image GetInteractionSymbol2() {
            return AbstractWrapper.GetSymbol("Push");
        }
    }
}
