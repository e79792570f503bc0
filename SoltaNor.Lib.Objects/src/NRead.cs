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
    /// Represents a reading field.
    /// </summary>
    [ResourceNodeInfo("CLR")]
    public class NRead : AbstractField {
        private InPortSingleDataTypeProvider instanceTypeProvider;
        private InPort instanceIP;
        private OutPortDataTypeProvider valueTypeProvider;
        private OutPort valueOP;

        /// <summary>
        /// Creates a node from a MemberInfo (to be used in NodeFactory)
        /// </summary>
        /// <param name="memberInfo">A MemberInfo.</param>
        /// <returns>A node that represents the given member info.</returns>
        public static NRead Creator(MemberInfo memberInfo) {
            // The cast throws when the member is not a FieldInfo.
            return new NRead((FieldInfo)memberInfo);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NRead"/> class that represents no field.
        /// </summary>
        public NRead() { }

        /// <summary>
        /// Constructor that creates a reading-field for the given field info.
        /// </summary>
        /// <param name="fieldInfo">Field info of a reading-field.</param>
        public NRead(FieldInfo fieldInfo)
            : base(fieldInfo) { }

        /// <see cref="AbstractWrapper.Init"/>
        protected override void Init() {
            // The base ports must exist before these ports are added, so base.Init runs first.
            base.Init();
            // The type provider is attached before the port is built so the port can use it to
            // type its connections.
            AttachExtension(instanceTypeProvider = new InPortSingleDataTypeProvider());
            instanceIP = new InPort(this, "instance", instanceTypeProvider);
            AttachExtension(valueTypeProvider = new OutPortDataTypeProvider());
            valueOP = new OutPort(this, "value", valueTypeProvider);
        }

        /// <see cref="AbstractField.CheckFieldInfo"/>
        protected override void CheckFieldInfo(FieldInfo fI) {
            String msg;
            if (fI == null) {
                throw new ArgumentNullException("fI");
            } else if (!ClrTools.CheckField(fI, false/*staticCheck*/, false/*writableCheck*/, out msg)) {
                throw new ArgumentException(msg, "fI");
            }
        }

        /// <see cref="AbstractField.InitPorts"/>
        protected override void InitPorts() {
            if (Field != null) {
                // The instance port accepts the type the field was reflected from, and the value
                // port carries the field's own type.
                instanceTypeProvider.SupportedDataType = Field.ReflectedType;
                valueTypeProvider.SupportedDataType = Field.FieldType;
                ClrTools.ConfigNodesParallelisation(this, Field.ReflectedType);
            } else {
                // With no field selected both ports lose their type, so nothing typed can stay
                // connected.
                instanceTypeProvider.SupportedDataType = null;
                valueTypeProvider.SupportedDataType = null;
            }
            UpdateVisualization();
        }

        /// <see cref="AbstractField.InitSelector"/>
        protected override void InitSelector(FieldSelector selector) {
            selector.MustBeStatic = false;
            selector.Writeable = false;
        }

        /// <see cref="AbstractWrapper.Work"/>
        public override void Work(TokenSet ts) {
            if (Field == null) {
                return;
            }

            if (!triggerIP.IsWorkingAllowed) {
                return;
            }

            // The trigger token is left out of the minimum state, so only the data inputs decide
            // whether a value is read.
            ts.ExcludeFromMinMaxCalculation(triggerIP.Name);
            TokenState minState = ts.MinTokenState;
            if (minState != TokenState.NotSet) {
                Object instance, value;
                // A null instance cannot be read from, so the output is marked not set instead of
                // throwing.
                if (ts[instanceIP].Value != null) {
                    instance = ts[instanceIP].Value;
                    // A failed read inside the target only clears the output, so downstream nodes
                    // keep running; any other failure is traced and leaves the output unchanged.
                    try {
                        value = Field.GetValue(instance);
                        valueOP.UpdateToken(value, minState, ts.StreamOfSet, ts.IndexOfSet);
                        // The trigger fires only after a successful read, never on failure.
                        triggerOP.Trigger(ts);
                    } catch (TargetInvocationException) {
                        /* method triggered an exception. but we catch them to allow dataflow processing. */
                        valueOP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
                    } catch (Exception ex) {
                        TraceWarning(439, Resources.NRead_ReadingFieldFailed, ex);
                    }
                } else {
                    valueOP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
                }
            } else {
                valueOP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
            }
        }

        protected override Image GetInteractionSymbol2() {
            // Read-only fields get no "Pull" symbol.
            if (Field != null && !Field.IsInitOnly) {
                return AbstractWrapper.GetSymbol("Pull");
            } else {
                return null;
            }
        }
    }
}
