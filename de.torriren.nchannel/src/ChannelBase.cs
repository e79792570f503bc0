using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;

namespace de.torriren.nchannel
{
    /// <summary>
    /// Events are always posted, never raised inline, so subclasses may call the Raise methods from
    /// any thread.
    /// </summary>
    public abstract class ChannelBase : IComponent, IChannel
    {
        #region ISite support

        private ISite site = null;

        /// <summary>
        /// A value representing the site of the component. 
        /// The site allows the component to exist within a container 
        /// and gain access to site facilities.
        /// </summary>
        public ISite Site
        {
            get
            {
                return site;
            }
            set
            {
                // Assigning the current site again returns here, so neither hook fires when
                // nothing changes.
                if (site == value) return;

                // The old site is still assigned while OnRemovingFromSite runs. Assigning null
                // runs only this hook.
                if (site != null)
                {
                    OnRemovingFromSite();
                }

                site = value;

                if (site != null)
                {
                    OnAddedToNewSite();
                }
            }
        }

        /// <summary>
        /// Called after a new site is assigned to the channel.
        /// This is typically the case, if the component is added to a container.
        /// </summary>
        protected virtual void OnAddedToNewSite() { }

        /// <summary>
        /// Called before the currently assigned site of the channel is removed.
        /// This is typically the case, if the component is removed from its container.
        /// </summary>
        protected virtual void OnRemovingFromSite() { }

        #endregion // ISite support

        #region Event raising

        /// <summary>
        /// The handler delegate is read when this is called, so subscribers added later miss this
        /// event. If no context was captured, the call runs on a task instead.
        /// </summary>
        protected void PostEventOnSyncContext(EventHandler handler)
        {
            if (handler == null) return;
            var call = new Action(() => handler(this, EventArgs.Empty));
            if (SyncContext == null)
            {
                Task.Factory.StartNew(RunHandler, call);
            }
            else
            {
                SyncContext.Post(RunHandler, call);
            }
        }

        /// <summary>
        /// Works like the overload above. The same ea instance goes to every subscriber in the
        /// invocation list.
        /// </summary>
        protected void PostEventOnSyncContext<T>(EventHandler<T> handler, T ea) where T : EventArgs
        {
            if (handler == null) return;
            var call = new Action(() => handler(this, ea));
            if (SyncContext == null)
            {
                Task.Factory.StartNew(RunHandler, call);
            } 
            else
            { 
                SyncContext.Post(RunHandler, call);
            }
        }

        /// <summary>
        /// Takes an object so one method serves both Task.Factory.StartNew and
        /// SynchronizationContext.Post.
        /// </summary>
        private void RunHandler(object handlerCall)
        {
            try
            {
                ((Action)handlerCall)();
            }
            catch (Exception ex) 
            {
                // If the hook itself throws, the handler's exception is rethrown, not the hook's.
                // Without a hook, the exception escapes into the task or onto the context's
                // thread.
                if (EventExceptionHook != null)
                {
                    try
                    {
                        EventExceptionHook.Invoke(ex);
                    }
                    catch (Exception)
                    {
                        throw ex;
                    }
                }
                else
                {
                    throw;
                }
            }
        }

        public event EventHandler<ConnectionEventArgs> ConnectionEstablished;

        protected void RaiseConnectionEstablished(IConnection connection)
        {
            this.PostEventOnSyncContext(
                ConnectionEstablished, 
                new ConnectionEventArgs(connection));
        }

        public event EventHandler<ChannelErrorEventArgs> StartingFailed;

        protected void RaiseStartingFailed(string message, Exception ex)
        {
            this.PostEventOnSyncContext(
                StartingFailed,
                new ChannelErrorEventArgs(message, ex));
        }
        
        public event EventHandler<ConnectionEventArgs> ConnectionDestroyed;

        protected void RaiseConnectionDestroyed(IConnection connection)
        {
            this.PostEventOnSyncContext(
                ConnectionDestroyed,
                new ConnectionEventArgs(connection));
        }
        
        public event EventHandler<MessageEventArgs> MessageReceived;

        protected void RaiseMessageReceived(IConnection connection, object message)
        {
            this.PostEventOnSyncContext(
                MessageReceived,
                new MessageEventArgs(message, connection));
        }

        public event EventHandler<TransmissionResultEventArgs> TransmissionResult;

        protected void RaiseTransmissionResult(IConnection conn, object handle, TransmissionException ex)
        {
            this.PostEventOnSyncContext(
                TransmissionResult,
                new TransmissionResultEventArgs(conn, handle, ex));
        }

        public event EventHandler<ConnectionHealthEventArgs> ConnectionHealthChanged;

        protected void RaiseConnectionHealthChanged(ConnectionHealthEventArgs ea)
        {
            this.PostEventOnSyncContext(
                ConnectionHealthChanged,
                ea);
        }

        #endregion // Event raising

        #region  IDisposable support

        /// <summary>
        /// Gets a value indicating whether this instance has been disposed.
        /// </summary>
        /// <value><c>true</c> if this instance is disposed; otherwise, <c>false</c>.</value>
        public bool IsDisposed { get; private set; }

        public event EventHandler Disposed;

        /// <summary>
        /// Releases all resource used by the component instance.
        /// </summary>
        /// <remarks>By implementing <see cref="IDisposable"/>, this object 
        /// can be destroyed deterministically.</remarks>
        public void Dispose()
        {
            // The flag is set before the event is posted, so repeated calls and the finalizer
            // return here.
            if (IsDisposed) return;
            IsDisposed = true;
            // After an explicit Dispose the finalizer is suppressed, so Disposed is posted only
            // once.
            GC.SuppressFinalize(this);
            OnDisposed();
        }

        /// <summary>
        /// Raises the Disposed event.
        /// </summary>
        protected virtual void OnDisposed()
        {
            this.PostEventOnSyncContext(Disposed);
        }

        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before the
        /// <see cref="ChannelBase"/> is reclaimed by garbage collection.
        /// </summary>
        ~ChannelBase()
        {
            // Runs only when Dispose was never called. Disposed is still posted in that case.
            Dispose();
        }

        #endregion
        
        protected SynchronizationContext SyncContext { get; private set; }

        public IObjectCodec ObjectCodec { get; private set; }

        /// <summary>
        /// Receives exceptions thrown by event handlers. When null, those exceptions are rethrown.
        /// </summary>
        public ExceptionHandler EventExceptionHook { get; set; }

        protected ChannelBase(IObjectCodec objectCodec)
        {
            this.ObjectCodec = objectCodec;
            // Captured at construction, so create the channel on the thread whose context should
            // run the handlers. If it is null there, handlers run on tasks.
            this.SyncContext = SynchronizationContext.Current;
        }

        #region IChannel members

        public abstract ConnectionProviderBase ConnectionProvider { get; }

        public abstract int ConnectionCount { get; }

        internal abstract void NoticeInterruption(Connection connection);

        internal abstract void NoticeDestruction(Connection connection);

        public abstract void Start();

        public abstract void Stop();

        public abstract bool IsStarted { get; }

        public abstract void Send(IConnection connection, object message, Object transmissionHandle);

        #endregion // IChannel members

    }
}
