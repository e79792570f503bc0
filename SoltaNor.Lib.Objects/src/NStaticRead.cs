namespace SoltaNor.Lib.Objects {
    using System;
    using System.Reflection;
    using System.Drawing;
    using SoltaNor.Core;
    using SoltaNor.Persistence;
    using SoltaNor.Ext.Objects;
    using SoltaNor.Lib.Objects.Properties;

    /// <summary>
    /// Represents a reading static field.
    /// </summary>
    [ResourceNodeInfo("CLR")]
    public class NStaticRead : AbstractField {
        private OutPortDataTypeProvider valueTypeProvider;
        private OutPort valueOP;

        /// <summary>
        /// Creates a node from a MemberInfo (to be used in NodeFactory)
        /// </summary>
        /// <param name="memberInfo">A MemberInfo.</param>
        /// <returns>A node that represents the given member info.</returns>
        public static NStaticRead Creator(MemberInfo memberInfo) {
            // The cast throws when the member is not a FieldInfo.
            return new NStaticRead((FieldInfo)memberInfo);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NStaticRead"/> class that represents no static field.
        /// </summary>
        public NStaticRead() { }

        /// <summary>
        /// Constructor that creates a reading-static-field for the given field info.
        /// </summary>
        /// <param name="fieldInfo">Field info of a reading-static-field.</param>
        public NStaticRead(FieldInfo fieldInfo)
            : base(fieldInfo) { }

        /// <see cref="AbstractWrapper.Init"/>
        protected override void Init() {
            base.Init();
            AttachExtension(valueTypeProvider = new OutPortDataTypeProvider());
            valueOP = new OutPort(this, "value", valueTypeProvider);
        }

        /// <see cref="AbstractField.CheckFieldInfo"/>
        protected override void CheckFieldInfo(FieldInfo fI) {
            String msg;
            if (fI == null) {
                throw new ArgumentNullException("fI");
            } else if (!ClrTools.CheckField(fI, true/*staticCheck*/, false/*writableCheck*/, out msg)) {
                throw new ArgumentException(msg, "fI");
            }
        }

        /// <see cref="AbstractField.InitSelector"/>
        protected override void InitSelector(FieldSelector selector) {
            selector.MustBeStatic = true;
            selector.Writeable = false;
        }

        /// <see cref="AbstractField.InitPorts"/>
        protected override void InitPorts() {
            // A static field has no instance port, so only the value port is typed.
            valueTypeProvider.SupportedDataType = Field != null ? Field.FieldType : null;
            UpdateVisualization();
            // The node is put on the scheduler here, since it has no data input that would start
            // it.
            Activate(); // append this nodes to the scheduler
        }

        /// <see cref="AbstractWrapper.Work"/>
        public override void Work(TokenSet ts) {
            if (Field == null) {
                return;
            }

            if (!triggerIP.IsWorkingAllowed) {
                return;
            }

            try {
                // The target is null because the field is static.
                Object value = Field.GetValue(null);
                // The value is always sent as valid, since no input state can reduce it.
                valueOP.UpdateToken(value, TokenState.Valid, ts.StreamOfSet, ts.IndexOfSet);
                triggerOP.Trigger(ts);
            } catch (TargetInvocationException) {
                /* method triggered an exception. but we catch them to allow dataflow processing. */
                valueOP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
            } catch (Exception ex) {
                TraceWarning(442, Resources.NStaticRead_ReadingStaticFieldFailed, ex);
            }
        }

        /// <see cref="AbstractWrapper.GetInteractionSymbol1"/>
        protected override Image GetInteractionSymbol1() {
            if (Field != null) {
                // Enum members show "EnumItem"; the hidden "value__" backing field of an enum is
                // treated as an ordinary field, and constants show "Constant".
                return AbstractWrapper.GetSymbol(Field.ReflectedType.IsEnum && !Field.Name.Equals("value__") ? "EnumItem" : (Field.IsLiteral ? "Constant" : "Field_Static"));
            } else {
                return AbstractWrapper.GetSymbol("Field_Static");
            }
        }

        /// <see cref="AbstractWrapper.GetInteractionSymbol2"/>
        protected override Image GetInteractionSymbol2() {
            // Enum members and constants cannot change, so only other fields get the "Pull"
            // symbol.
            if (Field != null && (!Field.ReflectedType.IsEnum || Field.Name.Equals("value__")) && !Field.IsLiteral) {
                return AbstractWrapper.GetSymbol("Pull");
            } else {
                return null;
            }
        }

        /// <see cref="AbstractWrapper.OnRestore"/>
        public override void OnRestore(IPropertyReader pr) {
            base.OnRestore(pr);
            // After restore a control trigger is pushed into the trigger port so the node reads
            // once without being triggered from outside.
            triggerIP.UpdateToken(new Token(ControlTrigger.Instance));
        }
    }
}
