using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using SoltaNor.Persistence;
using SoltaNor.Model;

namespace SoltaNor.Core
{

	/// <summary>
	/// The MessageBus class handles the tracing throughout the system.
	/// The tracing is handeled through the static <see cref="DefaultInstance"/>
	/// per default, but local instances will be possible if required.
	/// </summary>
	public class MessageBus : IStorable, IDisposable
	{
		private const string TRACE_LOCATION = "MessageBus_TraceLocation";
		private const string MSGBUS_SRC = "MessageBus";
		private const int TRACE_DEPTH = 3;
		private const bool LINE_NUMBER = false;
		
		private static MessageBus defaultInstance = null;
		
		/// <summary>
		/// Returns the static DefaultInstance of the MessageBus used throughout the system.
		/// </summary>
		public static MessageBus DefaultInstance
		{
			get
			{
				// The default bus is created on first access and attached to the six core trace
				// sources. Buses created with the constructor attach to none.
				if (defaultInstance == null)
				{
					defaultInstance = new MessageBus("default");
					defaultInstance.AtachToTraceSource(BaseObject.BaseTraceSource);
					defaultInstance.AtachToTraceSource(CoreTrace.TraceSource);
					defaultInstance.AtachToTraceSource(Runtime.RuntimeTraceSource);
					defaultInstance.AtachToTraceSource(Graph.GraphTraceSource);
					defaultInstance.AtachToTraceSource(Node.NodeTraceSource);
					defaultInstance.AtachToTraceSource(Port.PortTraceSource);
				}
				return defaultInstance;
			}
		}
		
		private readonly List<Message> history;
		
		private readonly MessageBusTraceListener traceListener;
		private readonly List<TraceSource> traceSources;
		
		private readonly Thread dispatcherThread;
		private readonly AutoResetEvent dispatcherEvent;
		private readonly Queue<Message> dispatcherQueue;
		
		private bool disposed = false;
		
		
		
		/// <summary>
		/// Creates a new message bus but does not attaches it to other trace sources.
		/// </summary>
		public MessageBus(string name)
		{
			traceListener = new MessageBusTraceListener(this, name);
			traceSources = new List<TraceSource>();
			history = new List<Message>();
			
			dispatcherEvent = new AutoResetEvent(false);
			dispatcherQueue = new Queue<Message>();
			dispatcherThread = new Thread(Dispatcher);
			dispatcherThread.Name = "MessageBus.Dispatcher";
			dispatcherThread.IsBackground = true;
			dispatcherThread.Priority = ThreadPriority.BelowNormal;
			dispatcherThread.Start();
		}
		
		MessageHandler messageHandlers;
		/// <summary>
		/// Event to be invoked when a message is received.
		/// </summary>
		public event MessageHandler Message
		{
			add
			{
				MessageHandler current = messageHandlers;
				MessageHandler prev;
				// Lock-free subscribe. If another thread replaced the delegate between the read
				// and the exchange, CompareExchange returns that newer value and the combine is
				// retried against it. This way no concurrent subscription is lost.
				do
				{
					prev = current;
					MessageHandler next = (MessageHandler)Delegate.Combine(prev, value);
					current = Interlocked.CompareExchange(ref messageHandlers, next, prev);
				}
				while (current != prev);
			}
			remove
			{
				MessageHandler current = messageHandlers;
				MessageHandler prev;
				// Same retry loop as add, so a concurrent add or remove is not overwritten.
				do
				{
					prev = current;
					MessageHandler next = (MessageHandler)Delegate.Remove(prev, value);
					current = Interlocked.CompareExchange(ref messageHandlers, next, prev);
				}
				while (current != prev);
			}
		}
		
		private bool storeHistory = true;
		
		/// <summary>
		/// Enables and disables the message history.
		/// </summary>
		public bool StoreHistory
		{
			get { return (storeHistory); }
			set { storeHistory = value; }
		}
		
		/// <summary>
		/// The message <see cref="Message"/> history.
		/// </summary>
		public IEnumerable<Message> History
		{
			get { lock (history) { return (history.ToArray()); } }
		}
		
		/// <summary>
		/// Clears all messages in the history.
		/// </summary>
		public void ClearHistory()
		{
			lock (history) { history.Clear(); }
		}
		
		
		/// <summary>
		/// Attaches the message bus to a trace source.
		/// </summary>
		public void AtachToTraceSource(TraceSource source)
		{
			// The check keeps the listener from being added twice, which would deliver every trace
			// from that source twice.
			if (!traceSources.Contains(source))
			{
				traceSources.Add(source);
				source.Listeners.Add(traceListener);
			}
		}
		
		/// <summary>
		/// Detaches the message bus from a trace source.
		/// </summary>
		public void DetachFromTraceSource(TraceSource source)
		{
			if (traceSources.Contains(source))
			{
				source.Listeners.Remove(traceListener);
				traceSources.Remove(source);
			}
		}
		
		/// <summary>
		/// Enables and disabled tracing of the location (code line) of the received messages
		/// in the debugger. Use with care as it slows down the debug process.
		/// </summary>
		public bool TraceLocation { get; set; }



		/// <summary>
		/// Runs on its own thread for the bus's lifetime. An AutoResetEvent merges several Set
		/// calls into one wake-up, so each wake drains the whole queue rather than taking one
		/// message. Dispose sets the event so this loop can see the flag and return.
		/// </summary>
		private void Dispatcher()
		{
			Message msg = default(Message);
			while (!IsDisposed)
			{
				dispatcherEvent.WaitOne();
				// Messages still queued when disposal is noticed are never delivered.
				if (IsDisposed) { return; }
				while (TryDequeueForDispatch(ref msg))
				{
					// Handlers run on the dispatcher thread, not the sender's thread. They are
					// called one message at a time, in the order the messages were queued.
					MessageHandler handlers = messageHandlers;
					if (handlers != null)
					{
						handlers(msg);
					}
				}
			}
		}

		private void EnqueueForDispatch(Message msg)
		{
			lock (dispatcherQueue)
			{
				dispatcherQueue.Enqueue(msg);
				dispatcherEvent.Set();
			}
		}

		private bool TryDequeueForDispatch(ref Message msg)
		{
			lock (dispatcherQueue)
			{
				if (dispatcherQueue.Count > 0)
				{
					msg = dispatcherQueue.Dequeue();
					return (true);
				}
				return (false);
			}
		}



		private void Process(Message msg, int traceDepth)
		{
			// After disposal, messages are dropped without being stored or queued.
			if (IsDisposed) { return; }
			
			// The location must be taken here, on the sending thread. By the time the dispatcher
			// thread handles the message, the caller's stack is gone.
			if (TraceLocation)
			{
				msg.Location = LogTools.Location(traceDepth, LINE_NUMBER);
			}
			
			if (storeHistory)
			{
				lock (history) { history.Add(msg); }
			}

			// History and location are filled in before queuing, so the order in History matches
			// the order of dispatch.
			EnqueueForDispatch(msg);
		}

		/// <summary>
		/// Send a message <see cref="SoltaNor.Core.Message"/> through the bus.
		/// The dispatcher thread ensures the correct delivery to the <see cref="MessageHandler"/>.
		/// </summary>
		public void Send(Message msg)
		{
			Process(msg, TRACE_DEPTH);
		}
		
		/// <summary>
		/// Convenience method to send a message <see cref="SoltaNor.Core.Message"/> through the bus.
		/// The dispatcher thread ensures the correct delivery to the <see cref="MessageHandler"/>.
		/// </summary>
		public void Send(TraceEventType typ, string source, int id, string text, params object[] data)
		{
			Process(new Message(typ, source, id, text, data), TRACE_DEPTH);
		}
		
		/// <summary>
		/// Convenience method to send an error message <see cref="SoltaNor.Core.Message"/> through the bus.
		/// </summary>
		public void SendError(int id, string text, params object[] data)
		{
			Process(new Message(TraceEventType.Error, MSGBUS_SRC, id, text, data), TRACE_DEPTH);
		}
		
		/// <summary>
		/// Convenience method to send an error message <see cref="SoltaNor.Core.Message"/> trough the bus.
		/// </summary>
		public void SendError(int id, string text)
		{
			Process(new Message(TraceEventType.Error, MSGBUS_SRC, id, text), TRACE_DEPTH);
		}
		
		/// <summary>
		/// Convenience method to send a warning message <see cref="SoltaNor.Core.Message"/> trough the bus.
		/// </summary>
		public void SendWarning(int id, string text, params object[] data)
		{
			Process(new Message(TraceEventType.Warning, MSGBUS_SRC ,id, text, data), TRACE_DEPTH);
		}
		
		/// <summary>
		/// Convenience method to send a warning message <see cref="SoltaNor.Core.Message"/> trough the bus.
		/// </summary>
		public void SendWarning(int id, string text)
		{
			Process(new Message(TraceEventType.Warning, MSGBUS_SRC, id, text), TRACE_DEPTH);
		}
		
		/// <summary>
		/// Convenience method to send an info text <see cref="SoltaNor.Core.Message"/> trough the bus.
		/// </summary>
		public void SendInfo(int id, string text)
		{
			Process(new Message(TraceEventType.Information, MSGBUS_SRC, id, text), TRACE_DEPTH);
		}
		
		/// <summary>
		/// Convenience method to send an info text <see cref="SoltaNor.Core.Message"/> trough the bus.
		/// </summary>
		public void SendInfo(int id, string text, params object[] data)
		{
			Process(new Message(TraceEventType.Information, MSGBUS_SRC, id, text, data), TRACE_DEPTH);
		}
		
		/// <summary>
		/// Convenience method to send an verbose text <see cref="SoltaNor.Core.Message"/> trough the bus.
		/// </summary>
		public void SendVerbose(int id, string text)
		{
			Process(new Message(TraceEventType.Verbose, MSGBUS_SRC, id, text), TRACE_DEPTH);
		}
		
		/// <summary>
		/// Convenience method to send an verbose text <see cref="SoltaNor.Core.Message"/> trough the bus.
		/// </summary>
		public void SendVerbose(int id, string text, params object[] data)
		{
			Process(new Message(TraceEventType.Verbose, MSGBUS_SRC, id, text, data), TRACE_DEPTH);
		}


		/// <summary>
		/// Writes the trace location setting to the provided <see cref="IPropertyWriter"/>.
		/// </summary>
		public void OnStore(IPropertyWriter pw)
		{
			pw.WriteProperty(TRACE_LOCATION, TraceLocation);
		}
		
		/// <summary>
		/// Reads the trace location setting from the provided <see cref="IPropertyReader"/>.
		/// </summary>
		public void OnRestore(IPropertyReader pr)
		{
			// The current value is passed as the fallback, so a missing key leaves the setting
			// unchanged.
			TraceLocation = pr.ReadPropertyAsBoolean(TRACE_LOCATION, TraceLocation);
		}

		private class MessageBusTraceListener : TraceListener
		{
			/// <summary>
			/// Listener callbacks are reached through more stack frames than a direct Send, so they
			/// skip 3 + 2 = 5 frames to report the tracing caller.
			/// </summary>
			private const int TD = TRACE_DEPTH + 2;
			
			private readonly MessageBus msgBus;
			public MessageBusTraceListener(MessageBus msgBus, string name) : base(name)
			{
				this.msgBus = msgBus;
			}
			
			public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
			{
				// A single data object is wrapped in an array, so subscribers always get the same
				// array shape as the params overload.
				msgBus.Process(new Message(eventType, source, id, null, new object[] { data }), TD);
			}

			public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, params object[] data)
			{
				msgBus.Process(new Message(eventType, source, id, null, data), TD);
			}
			
			public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id)
			{
				msgBus.Process(new Message(eventType, source, id, null), TD);
			}

			public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
			{
				msgBus.Process(new Message(eventType, source, id, message), TD);
			}

			public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
			{
				// The format string is expanded here, on the tracing thread. A Message built this
				// way carries only the finished text.
				msgBus.Process(new Message(eventType, source, id, String.Format(format, args)), TD);
			}

			public override void Fail(String message)
			{
				msgBus.Process(new Message(TraceEventType.Error, null, 0, message), TD);
			}
			
			public override void Fail(string message, string detailMessage)
			{
				msgBus.Process(new Message(TraceEventType.Error, null, 0, message, detailMessage, new object[0]), TD);
			}

			/// <summary>
			/// Write does not buffer partial lines. Each call becomes its own Information message,
			/// the same as WriteLine.
			/// </summary>
			public override void Write(string message)
			{
				msgBus.Process(new Message(TraceEventType.Information, null, 0, message), TD);
			}

			public override void WriteLine(string message)
			{
				msgBus.Process(new Message(TraceEventType.Information, null, 0, message), TD);
			}
		}


		/// <summary>
		/// Disposes the local <see cref="MessageBus"/>.
		/// This includes releasing the resources used by the thread dispatcher.
		/// </summary>
		public void Dispose()
		{
			// The flag is checked and set under the lock, so Dispose runs its body only once,
			// whether called directly or from the finalizer.
			lock (disposeLock)
			{
				if (disposed) return;
				disposed = true;
			}
			GC.SuppressFinalize(this);

			// Wakes the dispatcher so it can observe the flag and end its thread.
			dispatcherEvent.Set();
		}
		
		private readonly object disposeLock = new object();
		private bool IsDisposed
		{
			get
			{
				bool val;
				lock (disposeLock)
				{
					val = disposed;
				}
				return val;
			}
		}
		
		/// <summary>
		/// Destructor.
		/// </summary>
		~MessageBus()
		{
			Dispose();
		}

	}
}
