/*
 * Base for graph nodes that subscribe to a CLR event chosen by reflection and turn each raised
 * event into output tokens. The Event setter validates a new choice through the subclass's
 * CheckEventInfo, ends the old Stream, rebuilds the ports, moves the handler subscription with
 * UpdateEventBinding and opens a new Stream. Handler runs on whatever thread raises the event: it
 * queues the sender and arguments and activates the node. Work then emits one queued pair per call
 * on the sender, eventArgs and trigger ports, all at the same stream index. The selected event is
 * saved as a descriptor string and resolved again on restore.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using SoltaNor.Core;
using SoltaNor.Ext.Objects;
using SoltaNor.Ext.Visual;

namespace SoltaNor.Lib.Objects
{
    public abstract class AbstractEvent : AbstractWrapper
    {
        #region Members

        private EventInfo eventInfo;
        /// <summary>
        /// Kept as a single delegate so that adding and removing build their delegates from the
        /// same target and method; delegates with equal target and method compare equal, which lets
        /// RemoveEventHandler find the earlier subscription.
        /// </summary>
        private EventHandler handlerDelegate;
        private OutPort senderOP;
        private OutPortDataTypeProvider argsTypeProvider;
        private OutPort argsOP;
        private TriggerOutPort triggerOP;
        /// <summary>
        /// First-in, first-out list of {sender, args} pairs that Handler fills and Work drains one
        /// pair per call; every access locks the queue itself.
        /// </summary>
        private readonly Queue<object[]> eventQueue = new Queue<object[]>(2);
        private object lastInstance; // hold the last instance to detach/register delegate correctly
        /// <summary>
        /// Static, so one selector control is shared by every node of this class hierarchy;
        /// InitControlPanel creates it on first use.
        /// </summary>
        private static EventSelector selector;
        /// <summary>
        /// Numbers the emitted samples; the Event setter ends it and creates a new one each time it
        /// accepts a different event.
        /// </summary>
        private Stream stream;

        #endregion Members

        #region Constructor

        protected AbstractEvent() { }

        protected AbstractEvent(EventInfo eventInfo)
        {
            // Goes through the setter, so the event is checked and bound like any later selection;
            // if CheckEventInfo rejects it, a warning is traced and Event stays null.
            Event = eventInfo;
        }

        #endregion Constructor

        #region AbstractWrapper overrides

        protected override void Init()
        {
            base.Init();
            // The sender port is typed object, while the eventArgs port takes its type from
            // argsTypeProvider, which InitPorts sets from the event's delegate signature.
            triggerOP = new TriggerOutPort(this);
            senderOP = new OutPort(this, "sender", typeof(object));
            argsTypeProvider = new OutPortDataTypeProvider();
            argsOP = new OutPort(this, "eventArgs", argsTypeProvider);
            // Handler is kept as a delegate for UpdateEventBinding, which rebinds it to each
            // event's own handler type.
            handlerDelegate = Handler;
        }

        #endregion AbstractWrapper overrides

        protected abstract void InitSelector(EventSelector selector);

        protected abstract void CheckEventInfo(EventInfo eI);

        /// <summary>
        /// Gets or sets the selected event.
        /// </summary>
        protected EventInfo Event
        {
            get { return eventInfo; }
            private set
            {
                // Selecting the same event again does nothing, so neither the subscription nor the
                // stream is reset.
                if (eventInfo == value)
                    return;

                try
                {
                    if (value != null)
                    {
                        // An ArgumentException thrown here is caught below and leaves eventInfo,
                        // its handler and its stream unchanged.
                        CheckEventInfo(value);
                    }

                    // The previous event's stream is ended before the swap, so no token of the new
                    // event is published on it.
                    if (stream != null)
                    {
                        stream.NotifyEndOfStream();
                        stream = null;
                    }

                    // The old event is kept so UpdateEventBinding can unsubscribe from it on
                    // lastInstance.
                    EventInfo oldEventInfo = eventInfo;
                    eventInfo = value;

                    if (selector != null)
                    {
                        selector.Event = eventInfo;
                    }

                    // Ports are rebuilt first, then the handler moves from the old event to the
                    // new one on the last known instance; an instance event with no instance yet
                    // is not attached until Work supplies one.
                    InitPorts();
                    UpdateEventBinding(lastInstance, oldEventInfo);

                    stream = new Stream(this);
                }
                catch (ArgumentException e)
                {
                    TraceWarning(433, Properties.Resources.AbstractEvent_InvalidEventSelected, e);
                }
            }
        }

        protected override string GetTextLine1()
        {
            return Event != null ? ClrTools.GetNamespaceCaption(Event.ReflectedType.Namespace) : "";
        }

        protected override string GetTextLine2()
        {
            return Event != null ? ClrTools.GetTypeCaption(Event.ReflectedType) + "." + ClrTools.GetEventCaption(Event, true) : "";
        }

        protected override void InitControlPanel(NodeControlPanelExtension ctrlPanelExt)
        {
            if (selector == null)
            {
                selector = new EventSelector();
                selector.Dock = DockStyle.Fill;
            }

            ctrlPanelExt.Control = selector;

            ctrlPanelExt.Show += CtrlPanelExtShow;
            ctrlPanelExt.Hide += CtrlPanelExtHide;
        }

        private void CtrlPanelExtShow(object sender, EventArgs e)
        {
            InitSelector(selector);

            selector.Event = Event;
            selector.EventSelected += EventSelector_EventSelected;
        }

        private void CtrlPanelExtHide(object sender, EventArgs e)
        {
            selector.EventSelected -= EventSelector_EventSelected;
        }

        private void EventSelector_EventSelected(object sender, EventArgs e)
        {
            Event = ((EventSelector)sender).Event;
        }

        /// <summary>
        /// Updates the event handler binding.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="oldEventInfo">The previously bound event info.</param>
        protected void UpdateEventBinding(object instance, EventInfo oldEventInfo)
        {
            // Nothing changes when both the instance and the event are the same. The Event setter
            // passes the old event while eventInfo already holds the new one, so a real event
            // change never returns here.
            if (lastInstance == instance && oldEventInfo == this.eventInfo) return;

            if (oldEventInfo != null)
            {
                // A static event needs no target, so it is removed even with a null lastInstance;
                // an instance event is removed only if there was an instance.
                if (oldEventInfo.GetRemoveMethod().IsStatic || lastInstance != null)
                {
                    // Delegate.CreateDelegate turns Handler into the event's own delegate type,
                    // which works when that type's parameters can be passed as (object,
                    // EventArgs), for example MouseEventHandler(object, MouseEventArgs). It has
                    // the same target and method as the delegate that was added, so the removal
                    // matches it.
                    oldEventInfo.RemoveEventHandler(lastInstance, Delegate.CreateDelegate(oldEventInfo.EventHandlerType, handlerDelegate.Target, handlerDelegate.Method));
                    TraceVerbose(435, Properties.Resources.AbstractEvent_EventHandlerRemoved);
                }
            }

            if (Event != null)
            {
                // The current event is attached on the new instance; a static event is attached
                // even when instance is null.
                if (Event.GetAddMethod().IsStatic || instance != null)
                {
                    Event.AddEventHandler(instance, Delegate.CreateDelegate(Event.EventHandlerType, handlerDelegate.Target, handlerDelegate.Method));
                    TraceVerbose(434, Properties.Resources.AbstractEvent_EventHandlerAttached);
                }
            }

            lastInstance = instance;
        }

        public override void Work(TokenSet ts)
        {
            lock (eventQueue)
            {
                // One event is emitted per call: the stream moves to a new sample and the sender,
                // args and trigger ports all publish at that index, so downstream nodes see them
                // as one sample.
                if (eventQueue.Count > 0)
                {
                    object[] e = eventQueue.Dequeue();
                    stream.NotifyNextSample();
                    senderOP.UpdateToken(e[0], TokenState.Valid, stream, stream.LastPublishedIndex);
                    argsOP.UpdateToken(e[1], TokenState.Valid, stream, stream.LastPublishedIndex);
                    triggerOP.TriggerValid(stream, stream.LastPublishedIndex);

                    if (eventQueue.Count > 0) // reactivate node if still event data to process
                        Reactivate = true;
                }
                else
                {
                    // With nothing queued, both data ports are marked not set instead of repeating
                    // the last event.
                    senderOP.UpdateTokenNotSet();
                    argsOP.UpdateTokenNotSet();
                }
            }
        }

        private void Handler(object sender, EventArgs e)
        {
            TraceVerbose(436, Properties.Resources.AbstractEvent_EventReceived);

            lock (eventQueue)
            {
                // One entry and one activation per raised event; if events arrive faster than Work
                // runs, entries build up and Work reactivates itself until the queue is empty.
                eventQueue.Enqueue(new object[] { sender, e });
            }

            Activate();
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

            if (Event != null) // store properties only if method is defined
            {
                // The descriptor is written with a leading newline; OnRestore passes the stored
                // text to ClrTools.FindEvent as read.
                pw.WriteProperty("event", "\n" + ClrTools.GetDescriptor(Event));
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
            string eventDescriptor = pr.ReadPropertyAsString("event", null);
            if (eventDescriptor != null)
            {
                try
                {
                    // Goes through the Event setter, so the restored event is checked and the
                    // ports are rebuilt; with no instance known yet, an instance event is attached
                    // only once Work supplies one.
                    Event = ClrTools.FindEvent(eventDescriptor);
                }
                catch (Exception e)
                {
                    // An event that cannot be resolved is only traced; the node keeps the Event it
                    // had.
                    TraceWarning(437, Properties.Resources.AbstractEvent_EventNotFound, e);
                }
            }
            base.OnRestore(pr);
        }

        protected override void InitPorts()
        {
            if (Event != null && Event.EventHandlerType != null)
            {
                // The delegate type is read through its Invoke method: for (object sender,
                // MouseEventArgs e) the eventArgs port gets type MouseEventArgs, and any parameter
                // count other than two leaves it untyped (null).
                MethodInfo method = Event.EventHandlerType.GetMethod("Invoke");
                ParameterInfo[] parameters = method.GetParameters();

                argsTypeProvider.SupportedDataType = parameters.Length == 2 ? parameters[1].ParameterType : null;
                ClrTools.ConfigNodesParallelisation(this, Event.ReflectedType);
            }
            else
            {
                argsTypeProvider.SupportedDataType = null;
            }
            UpdateVisualization();
        }

        protected override Image GetInteractionSymbol1()
        {
            return AbstractWrapper.GetSymbol("Event");
        }
    }
}
