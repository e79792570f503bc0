/*
 * Event node for instance (non-static) events: the object whose event is watched arrives on the
 * instance port, which is typed to the type the event was reflected from. On every Work call the
 * subscription is moved to the latest instance before the base class emits the next queued event.
 */
using System;
using System.Reflection;
using SoltaNor.Core;
using SoltaNor.Ext.Objects;

namespace SoltaNor.Lib.Objects
{
    [ResourceNodeInfo("CLR")]
    public class NEvent : AbstractEvent
    {
        #region Input ports

        private InPortSingleDataTypeProvider instanceTypeProvider;
        private InPort instanceIP;

        #endregion Input ports

        public static NEvent Creator(MemberInfo memberInfo)
        {
            return new NEvent((EventInfo)memberInfo);
        }
        
        #region Constructor

        public NEvent() { }

        public NEvent(EventInfo eventInfo)
            : base(eventInfo)
        {
        }

        #endregion Constructor

        #region FunctionWrapper overrides

        protected override void CheckEventInfo(EventInfo eI)
        {
            if (eI == null)
                throw new ArgumentNullException("eI");

            // The event is rejected if either of its add or remove accessors is static;
            // InitSelector also hides static events in the selector.
            if (eI.GetAddMethod().IsStatic || eI.GetRemoveMethod().IsStatic)
                throw new ArgumentException(Properties.Resources.NEvent_CheckEventInfo_TheEventIsStatic, "eI");
        }

        protected override void Init()
        {
            base.Init();
            instanceTypeProvider = new InPortSingleDataTypeProvider();
            instanceIP = new InPort(this, "instance", instanceTypeProvider);
        }

        protected override void InitSelector(EventSelector selector)
        {
            selector.ShowStaticEvents = false;
        }

        protected override void InitPorts()
        {
            // ReflectedType is the type the event was looked up on, which may be a subclass of the
            // declaring type.
            instanceTypeProvider.SupportedDataType = Event != null ? Event.ReflectedType : null;
            base.InitPorts();
        }

        /// <summary>
        /// This method should be non-blocking
        /// </summary>
        public override void Work(TokenSet ts)
        {
            object instance = null;
            Token instanceToken = ts[instanceIP];
            // Any state above the enum's zero value counts as carrying an instance; otherwise
            // instance stays null, and UpdateEventBinding detaches from the previous object
            // without attaching to a new one.
            if (instanceToken.State > 0)
                instance = instanceToken.Value;

            // Passing the current Event as the old one means a call with the same instance returns
            // at once, and only an instance change moves the subscription.
            UpdateEventBinding(instance, Event);

            base.Work(ts);
        }

        #endregion  FunctionWrapper overrides
    }
}
