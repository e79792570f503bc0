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
    /// Represents an static event.
    /// </summary>
    [ResourceNodeInfo("CLR")]
    public class NStaticEvent : AbstractEvent {
        /// <summary>
        /// Creates a node from a MemberInfo (to be used in NodeFactory)
        /// </summary>
        /// <param name="memberInfo">A MemberInfo.</param>
        /// <returns>A node that represents the given member info.</returns>
        public static NStaticEvent Creator(MemberInfo memberInfo) {
            // The cast throws InvalidCastException when the factory passes a member that is not an
            // EventInfo, so only event members may be registered for this creator.
            return new NStaticEvent((EventInfo)memberInfo);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NStaticEvent"/> class that represents no static event.
        /// </summary>
        public NStaticEvent() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="NStaticEvent"/> class that represents the given static event.
        /// </summary>
        /// <param name="eventInfo">An EventInfo.</param>
        public NStaticEvent(EventInfo eventInfo)
            : base(eventInfo) { }

        /// <see cref="AbstractEvent.CheckEventInfo"/>
        protected override void CheckEventInfo(EventInfo eI) {
            // A null event is rejected before any accessor is inspected, because the accessor
            // checks below dereference it.
            if (eI == null) {
                throw new ArgumentNullException("eI");
            } else if (!eI.GetAddMethod().IsStatic || !eI.GetRemoveMethod().IsStatic) {
                throw new ArgumentException(Resources.NStaticEvent_EventIsNotStatic, "eI");
            }
        }

        protected override void InitSelector(EventSelector selector) {
            selector.ShowStaticEvents = true;
        }

        /// <summary>
        /// Static events always use the "Event_Static" symbol, whatever event is selected.
        /// </summary>
        protected override Image GetInteractionSymbol1() {
            return AbstractWrapper.GetSymbol("Event_Static");
        }
    }
}
