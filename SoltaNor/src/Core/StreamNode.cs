/*
 * Base class for nodes whose Work receives a TokenSet built according to the synchronization mode.
 * In mode No, a fresh TokenSet goes straight to Work. In IndexGroup, a TokenSynchronizer groups
 * incoming tokens by index into a queue, and Work takes one group per call. IndexGroupAndSort also
 * passes those groups through a TokenSetSorter before releasing them. The mode setter and
 * RegisterStreamInPorts create or drop these helpers, and rejections from either helper are
 * re-raised as the TokenRejected and TokenSetRejected events.
 */
using System;
using System.Collections.Generic;
using SoltaNor.Persistence;

namespace SoltaNor.Core
{
	/// <summary>
	/// Base class for nodes that process streams.
	/// </summary>
	public abstract class StreamNode : Node
	{
		private TokenSynchronizer sync;
		private TokenSetSorter sort;

		private SynchronizationMode syncMode;
		/// <summary>
		/// Window sizes given to the synchronizer and sorter when they are built; the property
		/// setters also push new values into helpers that already exist.
		/// </summary>
		private int indexSyncWindow=32;
		private int indexSortWindow=32;
		/// <summary>
		/// When null, the synchronizer watches every InPort; when set, only these ports are grouped
		/// and Work fills in the others from their current tokens.
		/// </summary>
		private InPort[] syncedInPorts;

		/// <summary>
		/// Subclasses clear this to lock the mode; the setter then throws, and OnRestore skips the
		/// stored mode.
		/// </summary>
		private bool isSyncModeChangeable = true;

		public abstract void Work(TokenSet ts);

		// *** EVENTS ***
		private List<EventHandler<TokenSetRejectionEventArgs>> tokenSetRejectedHandler;
		public event EventHandler<TokenSetRejectionEventArgs> TokenSetRejected
		{
			add
			{
				// The handler list is created on the first subscription.
				if (tokenSetRejectedHandler == null)
				{
					tokenSetRejectedHandler = new List<EventHandler<TokenSetRejectionEventArgs>>();
				}

				tokenSetRejectedHandler.Add(value);
			}
			remove
			{
				tokenSetRejectedHandler.Remove(value);
				// The list is set back to null once it is empty, so OnTokenSetRejected creates no
				// event args when nobody listens.
				if (tokenSetRejectedHandler.Count == 0)
				{
					tokenSetRejectedHandler = null;
				}
			}
		}

		/// <summary>
		/// Calls each subscribed handler in subscription order, passing one shared args object.
		/// </summary>
		protected void OnTokenSetRejected(TokenSet tokenSet)
		{
			if (tokenSetRejectedHandler != null)
			{
				TokenSetRejectionEventArgs evtArgs = new TokenSetRejectionEventArgs(tokenSet);
				foreach (EventHandler<TokenSetRejectionEventArgs> evenMethod in tokenSetRejectedHandler)
				{
					evenMethod(this, evtArgs);
				}
			}
		}

		private List<EventHandler<TokenRejectionEventArgs>> tokenRejectedHandler;
		public event EventHandler<TokenRejectionEventArgs> TokenRejected
		{
			add
			{
				if (tokenRejectedHandler == null)
				{
					tokenRejectedHandler = new List<EventHandler<TokenRejectionEventArgs>>();
				}

				tokenRejectedHandler.Add(value);
			}
			remove
			{
				tokenRejectedHandler.Remove(value);
				if (tokenRejectedHandler.Count == 0)
				{
					tokenRejectedHandler = null;
				}
			}
		}

		protected void OnTokenRejected(Token token)
		{
			if (tokenRejectedHandler != null)
			{
				TokenRejectionEventArgs evtArgs = new TokenRejectionEventArgs(token);
				foreach (EventHandler<TokenRejectionEventArgs> evenMethod in tokenRejectedHandler)
				{
					evenMethod(this, evtArgs);
				}
			}
		}

		// *** SYNCHRONISATION ***
		public void RegisterStreamInPorts(params InPort[] inPorts)
		{
			// Helpers are rebuilt rather than updated, because the synchronizer takes its port
			// list only when it is constructed.
			this.syncedInPorts = inPorts;
			if (sort != null) DisposeSorter();
			if (sync != null) DisposeSynchronizer();
			if (syncMode == SynchronizationMode.IndexGroup ||
				syncMode == SynchronizationMode.IndexGroupAndSort)
			{
				InitSynchronizer();
			}
			if (syncMode == SynchronizationMode.IndexGroupAndSort)
			{
				InitSorter();
			}
		}

		public void RegisterStreamInPorts(params string[] inPortNames)
		{
			var inPorts = new List<InPort>();
			foreach(string inPortName in inPortNames)
			{
				// Each name must resolve through the node indexer to an InPort, or the cast
				// throws.
				inPorts.Add((InPort)this[inPortName]);
			}
			RegisterStreamInPorts(inPorts.ToArray());
		}

		public bool IsSynchronizationModeChangeable
		{
			get { return isSyncModeChangeable; }
			protected set { isSyncModeChangeable = value; }
		}

		public SynchronizationMode SynchronizationMode
		{
			get { return syncMode; }
			set
			{
				if(!isSyncModeChangeable)
				{
					throw new InvalidOperationException(Properties.Resources.StreamNode_SyncModeNotChangeable);
				}

				// Assigning the current value leaves the helpers untouched; otherwise only the
				// helpers the new mode needs are kept or created.
				if(syncMode != value)
				{
					syncMode = value;
					switch(syncMode)
					{
						case SynchronizationMode.No:  
							if (sort != null) DisposeSorter();
							if (sync != null) DisposeSynchronizer();
							break;
						case SynchronizationMode.IndexGroup:
							// Token sets still held by the sorter are dropped along with it, while
							// the synchronizer and its queue are kept.
							if (sort != null) DisposeSorter();
							if(sync==null) InitSynchronizer();
							break;
						case SynchronizationMode.IndexGroupAndSort:
							if (sync == null) InitSynchronizer();
							if (sort == null) InitSorter();
							break;
					}
				}				
			}
		}

		#region Properties

		public int IndexSyncWindow
		{
			get { return indexSyncWindow; }
			set
			{
				this.indexSyncWindow = value;
				if (sync != null) sync.IndexSyncWindow = indexSyncWindow;
			}
		}
		public int IndexSortWindow
		{
			get { return indexSortWindow; }
			set
			{
				this.indexSortWindow = value;
				if (sort != null) sort.MaxLength = indexSortWindow;
			}
		}
		#endregion

		/// <summary>
		/// Handles at most one token set per call and sets Reactivate after delivering one, so the
		/// node is run again to drain what is left.
		/// </summary>
		public override void Work()
		{
			switch(syncMode)
			{
				// Any mode other than the three listed does nothing.
				default:
					return;
				case SynchronizationMode.No:
					Work(new TokenSet(this));
					break;
				case SynchronizationMode.IndexGroup:
					// Queued groups are consumed first, one per call.
					if (sync.Queue.Count > 0)
					{
						if(syncedInPorts==null)
						{
							Work(sync.Queue.Dequeue());
						} else
						{
							var ts = sync.Queue.Dequeue();
							// Ports that are not registered stream ports are absent from the
							// group, so their current token is added without forcing a skip.
							foreach (InPort p in InPorts)
							{
								string port = p.Name;
								if (!ts.ContainsKey(port))
								{
									ts.Add(port, p.CurrentToken, forceTokenSkip:false);
								}
							}
							Work(ts);
						}
						Reactivate = true;
					} else
					{
						// With nothing queued, streams on the ports are fed to the synchronizer;
						// if no stream is present, the node runs with a plain TokenSet, as in mode
						// No.
						if (sync.IsStreamOnInPortsPresent())
						{
							sync.ProcessActivation();
							if (sync.Queue.Count > 0) this.Reactivate = true;
						} else
						{
							Work(new TokenSet(this));
						}
					}
					break;
				case SynchronizationMode.IndexGroupAndSort:
					// Every queued group moves into the sorter first, so it can order them within
					// the sort window before it releases one.
					while (sync.Queue.Count > 0)
					{
						sort.Insert(sync.Queue.Dequeue());
					}
					if (sort.HasNext())
					{
						if (syncedInPorts == null)
						{
							Work(sort.RemoveNext());
						} else
						{
							var ts = sort.RemoveNext();
							foreach (InPort p in InPorts)
							{
								string port = p.Name;
								if (!ts.ContainsKey(port))
								{
									ts.Add(port, p.CurrentToken, forceTokenSkip:false);
								}
							}
							Work(ts);
						}
						Reactivate = true;
					} else
					{
						if (sync.IsStreamOnInPortsPresent())
						{
							sync.ProcessActivation();
							if (sync.Queue.Count > 0) Reactivate=true;
						} else
						{
							Work(new TokenSet(this));
						}
					}
					break;
			}
		}

		public override void OnStore(IPropertyWriter pw)
		{
			base.OnStore(pw);
			pw.WritePropertyEnum("syncMode", SynchronizationMode);
		}

		public override void OnRestore(IPropertyReader pr)
		{
			base.OnRestore(pr);
			// The mode is read back only if it is changeable and was stored, because the setter
			// would otherwise throw.
			if(IsSynchronizationModeChangeable && pr.ContainsProperty("syncMode"))
			{
				SynchronizationMode = pr.ReadPropertyAsEnum("syncMode", SoltaNor.Core.SynchronizationMode.No);
			}
		}
		#region Synchronization

		private void InitSynchronizer()
		{
			// Uses the registered stream ports, or all InPorts if none were registered.
			sync = new TokenSynchronizer(syncedInPorts ?? this.InPorts, indexSyncWindow);
			sync.Rejection += sync_Rejection;
		}
		private void sync_Rejection(object sender, TokenRejectionEventArgs e)
		{
			OnTokenRejected(e.token);
		}
		private void DisposeSynchronizer()
		{
			// Unsubscribing before the reference is dropped stops the discarded helper from
			// calling back into this node.
			sync.Rejection -= sync_Rejection;
			sync = null;
		}

		private void InitSorter()
		{
			sort = new TokenSetSorter(indexSortWindow);
			sort.Rejection += sort_Rejection;
		}
		private void sort_Rejection(object sender, TokenSetRejectionEventArgs e)
		{
			OnTokenSetRejected(e.tokenSet);
		}
		private void DisposeSorter()
		{
			sort.Rejection -= sort_Rejection;
			sort = null;
		}
		#endregion
	}
}
