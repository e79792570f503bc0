namespace SoltaNor.Lib.Objects {
    using System;
    using System.Reflection;
    using System.Drawing;
    using SoltaNor.Core;
    using SoltaNor.Persistence;
    using SoltaNor.Model;
    using SoltaNor.Ext.Objects;
    using SoltaNor.Lib.Objects.Properties;

    /// <summary>
    /// Represents a writable field.
    /// </summary>
    [ResourceNodeInfo("CLR")]
    public class NWrite : AbstractField {
        private InPortSingleDataTypeProvider instanceTypeProvider;
        private InPort instanceIP;
        private InPortSingleDataTypeProvider valueTypeProvider;
        private InPort valueIP;

        /// <summary>
        /// Creates a node from a MemberInfo (to be used in NodeFactory)
        /// </summary>
        /// <param name="memberInfo">A MemberInfo.</param>
        /// <returns>A node that represents the given member info.</returns>
        public static NWrite Creator(MemberInfo memberInfo) {
            // The cast throws when the member is not a FieldInfo.
            return new NWrite((FieldInfo)memberInfo);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NWrite"/> class that represents no update-field.
        /// </summary>
        public NWrite() { }

        /// <summary>
        /// Constructor that creates an update-field for the given field info.
        /// </summary>
        /// <param name="fieldInfo">Field info of an update-field.</param>
        public NWrite(FieldInfo fieldInfo) : base(fieldInfo) { }

        /// <see cref="AbstractWrapper.Init"/>
        protected override void Init() {
            base.Init();
            AttachExtension(instanceTypeProvider = new InPortSingleDataTypeProvider());
            instanceIP = new InPort(this, "instance", instanceTypeProvider);
            AttachExtension(valueTypeProvider = new InPortSingleDataTypeProvider());
            valueIP = new InPort(this, "value", valueTypeProvider);
        }

        /// <see cref="AbstractField.CheckFieldInfo"/>
        protected override void CheckFieldInfo(FieldInfo fI) {
            String msg;
            if (fI == null) {
                throw new ArgumentNullException("fI");
            } else if (!ClrTools.CheckField(fI, false/*staticCheck*/, true/*check writeable*/, out msg)) {
                throw new ArgumentException(msg, "fI");
            }
        }

        /// <see cref="AbstractField.InitPorts"/>
        protected override void InitPorts() {
            if (Field != null) {
                // The instance port takes the reflected type and the value port the field type;
                // both are cleared when no field is selected.
                instanceTypeProvider.SupportedDataType = Field.ReflectedType;
                valueTypeProvider.SupportedDataType = Field.FieldType;
                ClrTools.ConfigNodesParallelisation(this, Field.ReflectedType);
            } else {
                instanceTypeProvider.SupportedDataType = null;
                valueTypeProvider.SupportedDataType = null;
            }
            UpdateVisualization();
        }

        /// <see cref="AbstractField.InitSelector"/>
        protected override void InitSelector(FieldSelector selector) {
            selector.MustBeStatic = false;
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

            // The trigger token is left out, so only the instance and value states decide whether
            // the write happens.
            ts.ExcludeFromMinMaxCalculation(triggerIP.Name);
            TokenState minState = ts.MinTokenState;
            if (minState != TokenState.NotSet) {
                Object instance, value;
                // A null instance skips the write silently and nothing goes to the output, unlike
                // NRead, which marks its output not set.
                if (ts[instanceIP].Value != null) {
                    instance = ts[instanceIP].Value;
                    // A null value is passed on to SetValue as it is.
                    value = ts[valueIP].Value;
                    try {
                        Field.SetValue(instance, value);
                        // The trigger fires only after a successful write; a failure inside the
                        // target is swallowed so the dataflow continues.
                        triggerOP.Trigger(ts);
                    } catch (TargetInvocationException) {
                        /* method triggered an exception. but we catch them to allow dataflow processing. */
                    } catch (Exception ex) {
                        TraceWarning(445, Resources.NWrite_WritingFieldFailed, ex);
                    }
                }
            }
        }

        /// <see cref="AbstractWrapper.GetInteractionSymbol2"/>
        protected override Image GetInteractionSymbol2() {
            // Writable instance fields always show "Push".
            return AbstractWrapper.GetSymbol("Push");
        }
    }
}
