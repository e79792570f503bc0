using System;
using System.Collections.Generic;
using SoltaNor.Persistence;
using SoltaNor.Properties;

namespace SoltaNor.Core
{
    /// <summary>
    /// Represents a port for receiving data.
    /// </summary>
    /// <remarks>
    /// This type is not thread safe. See remarks at
    /// <see cref="DGProject" />.
    /// </remarks>
    /// <seealso cref="Port" />
    /// <seealso cref="IOutPortDataTypeProvider" />
    public class InPort : Port, IOutPortDataTypeProvider
    {
        /// <summary>
        /// Gets or sets a value indicating whether the current token should be
        /// replaced by a <see cref="TokenState">NotSet</see> <see cref="Token" />
        /// after there is no connection.
        /// </summary>
        /// <value>
        /// <c>true</c> if the current token should be replaced
        /// after there is no connection; otherwise, <c>false</c>.
        /// </value>
        public virtual bool UpdateWithNotSetAtDisconnect
        {
            // Stored as is; a newly created port starts with false, while OnRestore uses true when
            // the setting is missing.
            get => updateWithNotSetAtDisconnect;
            set => updateWithNotSetAtDisconnect = value;
        }

        private bool updateWithNotSetAtDisconnect;

        /// <summary>
        /// May be null, because two constructors pass (Type[])null. SupportedTypes then falls back
        /// to an empty array.
        /// </summary>
        private readonly Type[] supportedTypes;
        private IInPortDataTypeProvider dataTypeProvider;

        /// <summary>
        /// Gets the data types which this ports accept as input data type.
        /// You should use this for checking purposes only.
        /// Use <see cref="ConnectionEndPoint" /> to get the port instance this port is connected to.
        /// </summary>
        /// <seealso cref="ConnectionEndPoint" />
        public virtual Type[] SupportedTypes
        {
            get
            {
                // An attached provider always wins over the constructor types. With neither, a new
                // empty array is returned on every call.
                if (dataTypeProvider != null)
                    return dataTypeProvider.SupportedDataTypes;

                else if (supportedTypes != null)
                    return this.supportedTypes;

                else
                    return new Type[0];
            }
        }

        /// <summary>
        /// The type chosen when the port was connected, and null while it is disconnected.
        /// UpdateToken converts incoming values to it.
        /// </summary>
        private Type selectedType;
        private OutPort connectedOutPort;

        /// <summary>
        /// Null means the port has no queue. Only the HasQueue setter creates or drops it.
        /// </summary>
        private Queue<Token> queue;
        /// <summary>
        /// The state of the last token offered to the queue, recorded even when that token was not
        /// enqueued. UpdateToken uses it to collapse runs of NotSet tokens.
        /// </summary>
        private TokenState lastTokenState;

        /// <summary>
        /// Indicates whether a token is waiting to become the current one.
        /// </summary>
        /// <seealso cref="HasWaitingToken" />
        private bool hasWaitingToken;

        /// <summary>
        /// Gets a value indicating whether the queue (if
        /// <see cref="HasQueue" /> is true) has at least 2 token to support
        /// node activity at every token of the queue.
        /// </summary>
        /// <value>
        /// <c>true</c> if the queue has at least 2 token;
        /// otherwise, <c>false</c>.
        /// Also <c>false</c> if there is not queue at all (<see cref="HasQueue" /> is <c>false</c>).
        /// </value>
        public virtual bool HasWaitingToken => hasWaitingToken;

        /// <summary>
        /// Only PrepareNextToken sets this, so it reflects the last preparation step and not the
        /// last arrival.
        /// </summary>
        private bool isCurrentTokenNew;

        /// <summary>
        /// Gets a value indicating whether the current token is new in
        /// contrast to the last token and the port has such a notion.
        /// </summary>
        /// <value>
        /// <c>true</c> if the current token is new;
        /// otherwise, <c>false</c> if the port has a notion or the token
        /// itself decides.
        /// This is relavant only it <see cref="HasQueue" /> is true.
        /// </value>
        public virtual bool IsCurrentTokenNew => isCurrentTokenNew;

        /// <summary>
        /// Starts as a NotSet token, so CurrentToken is never null before the first update.
        /// </summary>
        private Token currentToken = new(TokenState.NotSet);

        /// <summary>
        /// This event is raised after the <see cref="CurrentToken" /> is
        /// changed.
        /// </summary>
        public event EventHandler CurrentTokenChanged;

        /// <summary>
        /// This event is raised when something raises changes in the types
        /// supporting of this port. This includes:
        /// <ul>
        /// <li>setting <see cref="SupportedDataType"/></li>
        /// <li>changes of the attached <see cref="IInPortDataTypeProvider"/>
        /// in <see cref="DataTypeProvider"/></li>
        /// <li>calls to <see cref="OutPort.NotifyTypeSupportChanged"/> on the
        /// attached <see cref="OutPort"/> in <see cref="ConnectedOutPort"/>
        /// </li>
        /// <li>calls to <see cref="OutPort.NotifyTypeSupportChanged"/> on the
        /// attached <see cref="OutPort"/> in <see cref="ConnectedPorts"/>
        /// (can happen if the supported types of some other port changes)</li>
        /// </ul>
        /// </summary>
        /// <seealso cref="OutPort.TypeSupportChanged"/>
        public event EventHandler SupportedDataTypeChanged;

        /// <summary>
        /// The default of 100 is repeated in OnStore and OnRestore; all three must agree or stored
        /// capacities will change on reload.
        /// </summary>
        private int capacity = 100;

        /// <summary>
        /// Both flags default to true. TriggerInPort switches IsMandatory off.
        /// </summary>
        private bool queueable = true;
        private bool isMandatory = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="InPort" /> class
        /// and defines the supported types.
        /// </summary>
        /// <param name="parent">
        /// The parent <see cref="INode" /> of this
        /// new instance <see cref="INode.Children" />.
        /// May be <c>null</c> but then it's your responsibility that
        /// getting the parent is undefined.</param>
        /// <param name="name">The name of the in port.</param>
        /// <param name="dataTypes">
        /// Defines which types can be used from connected ports.
        /// If it's not defined, it depends on the value <see cref="TypeMatching"/>
        /// which data types can be accepted by this in port.
        /// May be <c>null</c> if defining the data types either by <see cref="SupportedDataType" />
        /// or by <see cref="DataTypeProvider" />.
        /// </param>
        public InPort(INode parent, string name, params Type[] dataTypes)
            : base(parent, name)
        {
            // The array is kept by reference. Calling with no type arguments gives an empty array,
            // not null.
            supportedTypes = dataTypes;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InPort" />
        /// class and attaches the given <see cref="IInPortDataTypeProvider" />
        /// to this port.
        /// </summary>
        /// <param name="parent">The parent <see cref="INode" /> of this
        /// new instance <see cref="INode.Children" />.
        /// May be <c>null</c> but then it's your responsibility that
        /// getting the parent is undefined.
        /// </param>
        /// <param name="name">The name of the in port.</param>
        /// <param name="typeProvider">
        /// The data type provider to attach to.
        /// This defines which data types can be accepted
        /// by this <see cref="InPort" />.
        /// Must not be <c>null</c>.
        /// </param>
        public InPort(INode parent, string name, IInPortDataTypeProvider typeProvider)
            : this(null, name, (Type[])null)
        {
            // The base constructor got no parent, so the port joins the parent's Children only
            // after the provider is attached. Anything reacting to the addition already sees the
            // provider's types.
            DataTypeProvider = typeProvider;

            // Without a parent the port is not added anywhere.
            if (parent != null)
                parent.Children.Add(this);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InPort" /> class.
        /// </summary>
        /// <param name="parent">The parent <see cref="INode" /> of this
        /// new instance <see cref="INode.Children" />.
        /// May be <c>null</c> but then it's your responsibility that
        /// getting the parent is undefined.</param>
        /// <param name="name">The name of the in port.</param>
        public InPort(INode parent, string name)
            : this(parent, name, (Type[])null)
        { }


        /// <summary>
        /// Gets or sets the data type provider.
        /// </summary>
        /// <value>
        /// The data type provider.
        /// </value>
        public IInPortDataTypeProvider DataTypeProvider
        {
            get => dataTypeProvider;
            set
            {
                // Setting the same provider again neither re-registers nor raises a notification.
                if (dataTypeProvider == value) return;

                // The old provider is detached first, so it no longer lists this port and its
                // change events stop reaching it.
                if (dataTypeProvider != null)
                {
                    dataTypeProvider.UnregisterInPort(this);
                    dataTypeProvider.SupportedDataTypesChanged -= dataTypeProvider_SupportedDataTypesChanged;
                }

                dataTypeProvider = value;

                if (dataTypeProvider != null)
                {
                    // The port subscribes before registering, so a change raised during
                    // RegisterInPort still reaches it. Teardown runs in the reverse order.
                    dataTypeProvider.SupportedDataTypesChanged += dataTypeProvider_SupportedDataTypesChanged;
                    dataTypeProvider.RegisterInPort(this);
                }

                // This also runs when the provider is set to null, so an existing connection is
                // re-matched and may be dropped.
                NotifyTypeSupportChanged();
            }
        }

        private void dataTypeProvider_SupportedDataTypesChanged(object sender, EventArgs e)
        {
            NotifyTypeSupportChanged();
        }

        /// <summary>
        /// Gets or sets the compatibility checker. This is the last
        /// chance to define connectable ports. No further information
        /// of the connecting out port and the connection process
        /// can be passed to the function anymore.
        /// May be <c>null</c> which causes the default check.
        /// </summary>
        /// <value>
        /// The compatibility checker function.
        /// </value>
        public virtual CompatibilityChecker<OutPort> CompatibilityChecker { get; set; }

        /// <summary>
        /// Gets the connection datatype if this port could be connected to a
        /// given <see cref="IPort" />.
        /// </summary>
        /// <param name="port">The port potential connecting port.</param>
        /// <param name="possibleTypeSelection">The <see cref="Type" /> selection if connectable, otherwise <c>null</c>.</param>
        /// <returns>The port which will be used if <see cref="TryConnect" /> is called.</returns>
        public override bool IsConnectableTo(IPort port, out Type possibleTypeSelection)
        {
            // Only an out port can be the other end. The out port decides, so both directions use
            // the same checker precedence.
            if (port is OutPort) return ((OutPort)port).InternalIsConnectableTo(this, out possibleTypeSelection);
            possibleTypeSelection = null;
            return false;
        }

        /// <summary>
        /// Tries the connect to the given <see cref="IPort" />.
        /// </summary>
        /// <param name="port">The <see cref="IPort" />.</param>
        /// <returns>
        /// <c>true</c> if connection is created; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="port" /> is <c>null</c>.</exception>
        public override bool TryConnect(IPort port)
        {
            // Null throws, while every other unsuitable port just returns false.
            if (port == null)
                throw new ArgumentNullException(nameof(port));

            // The cast below holds, because IsConnectableTo returns true only for an OutPort.
            if (IsConnectableTo(port, out Type typeSelection))
            {
                try
                {
                    ((OutPort)port).Connect(this, typeSelection);
                    return true;
                }
                catch (Exception ex)
                {
                    // Any exception thrown while connecting is traced as 522 and reported as false
                    // instead of propagating.
                    TraceError(522, Resources.InPort_TryConnectException, ex);
                }
            }

            return false;
        }


        /// <summary>
        /// Gets the connection end point.
        /// This is the same instance, but the method is declared
        /// for inheriting classes which may have input ports
        /// connecting to other objects providing the output data.
        /// </summary>
        public virtual InPort ConnectionEndPoint => this;

        /// <summary>
        /// Called by OutPort.Connect after it has recorded this port. An in port has at most one
        /// source.
        /// </summary>
        internal virtual void InternalConnect(OutPort outPort, Type typeSelection)
        {
            // Replacing a source goes through the old out port, so its list is updated and
            // InternalDisconnect runs here. That may push a NotSet token and activate the parent.
            if (connectedOutPort != null)
                connectedOutPort.Disconnect(this);

            connectedOutPort = outPort;

            if (connectedOutPort != null)
            {
                // The type is set before OnConnectionChange and the graph event, so listeners see
                // the selected type.
                SupportedDataType = typeSelection;
                OnConnectionChange(1);

                // The graph is only told when the parent belongs to one.
                if (Parent != null && Parent.Graph != null)
                    Parent.Graph.OnConnectionAffected(this, outPort, ConnectionEventTyp.Created);
            }
        }

        /// <summary>
        /// Disconnect the port.
        /// If this in port is not connected, nothing happens.
        /// </summary>
        public virtual void Disconnect()
        {
            // The disconnect is routed through the out port so that both sides are updated; the
            // out port calls InternalDisconnect back.
            if (connectedOutPort != null)
                connectedOutPort.Disconnect(this);
        }

        internal virtual void InternalDisconnect()
        {
            // This is a no-op when already disconnected, so repeated calls raise no events.
            if (connectedOutPort != null)
            {
                connectedOutPort = null;
                // With no selected type, UpdateToken stops converting values.
                SupportedDataType = null;
                OnConnectionChange(0);

                // Parent is dereferenced without a check here, so a port with this flag set needs
                // a parent.
                if (updateWithNotSetAtDisconnect)
                {
                    // This goes through UpdateToken, so with a queue the NotSet token is enqueued
                    // rather than becoming current at once.
                    UpdateToken(new Token(TokenState.NotSet));
                    Parent.Activate();
                }
            }
        }
        /// <summary>
        /// Gets a value indicating whether this in port is connected.
        /// </summary>
        /// <value>
        /// <c>true</c> if this in port is connected; otherwise, <c>false</c>.
        /// </value>
        public virtual bool IsConnected => connectedOutPort != null;


        /// <summary>
        /// Notifies the ports that the supported types may have been changed.
        /// </summary>
        /// <remarks>
        /// You usually need not call this method as it is called by
        /// some properties and methods setting the supported
        /// or possibly supported types.
        /// You can use this method if some other object alters the
        /// type supporting situation not affecting other data types.
        /// </remarks>
        public virtual void NotifyTypeSupportChanged()
        {
            // Only a connected port has a selected type to re-evaluate.
            if (connectedOutPort != null)
            {
                if (DataTypeTools.MatchConnectionDataType(this, connectedOutPort, out Type type))
                {
                    SupportedDataType = type;
                }
                else
                {
                    // Disconnecting through the out port also clears SupportedDataType.
                    connectedOutPort.Disconnect(this);
                }
            }
        }


        /// <summary>
        /// Updates the <see cref="Token" /> where <code>CurrentToken</code>
        /// is updated, if no queue is used, else enqueued in the queue.
        /// </summary>
        /// <param name="token">The <see cref="Token" />.</param>
        public virtual void UpdateToken(Token token)
        {
            // Values are converted only while a type is selected. Null values always pass
            // unconverted.
            if (selectedType != null && token.Value != null)
            {
                // A value whose type is assignable, such as a subclass or an interface
                // implementation, passes unchanged.
                if (!selectedType.IsAssignableFrom(token.Value.GetType()))
                {
                    try
                    {
                        object newtokenvalue = DataTypeTools.DoConversion(token.Value, selectedType);
                        token = new Token(newtokenvalue, token.State, token.Stream, token.Index);
                    }
                    catch (Exception ex)
                    {
                        // On failure the original token is kept and only warning 520 is traced, so
                        // a value of another type can still reach the node.
                        this.TraceWarning(520, string.Format(Resources.InPort_UpdateToken_Conversion_Impossible, token.Value.GetType().FullName, selectedType.FullName), ex);
                    }
                }
            }

            if (queue != null)
            {
                // A NotSet token is dropped only when the queue is non-empty and the previous
                // offered token was also NotSet. For example, Valid, NotSet, NotSet, NotSet queues
                // as Valid, NotSet.
                if (queue.Count == 0 || token.State != TokenState.NotSet || lastTokenState != TokenState.NotSet)
                {
                    // When full, the oldest token is dropped. With a capacity of 100, the 101st
                    // token evicts the first.
                    if (queue.Count < Capacity)
                        queue.Enqueue(token);
                    else
                    {
                        queue.Dequeue();
                        queue.Enqueue(token);
                    }
                }

                // Recorded even for a dropped token, so a run of NotSet tokens stays collapsed.
                lastTokenState = token.State;
            }
            else
                CurrentToken = token;

            // Set on every call, including when a NotSet token was dropped.
            hasWaitingToken = true;
            OnUpdate(token);
        }

        /// <summary>
        /// Prepares the next token to be the current one.
        /// If a queue is used, the <see cref="CurrentToken" /> is set to the
        /// next available element. If the queue gets empty,
        /// <see cref="HasWaitingToken" /> will be <c>false</c>.
        /// If no queue is used, the <see cref="CurrentToken" /> will be set to the
        /// waiting token, regardless if that is <c>null</c>.
        /// </summary>
        public virtual void PrepareNextToken()
        {
            if (queue != null && queue.Count > 0)
            {
                // Each dequeued token counts as new, even if it equals the previous one.
                CurrentToken = queue.Dequeue();
                isCurrentTokenNew = true;

                // The flag stays true while tokens remain, so the node can be run again for each
                // queued token.
                if (queue.Count == 0)
                    hasWaitingToken = false;
            }
            else
            {
                // Without a queue, CurrentToken was already set in UpdateToken; this only consumes
                // the waiting flag.
                if (hasWaitingToken)
                {
                    hasWaitingToken = false;
                    isCurrentTokenNew = true;
                }
                else
                {
                    // A second call without an update in between reports the current token as not
                    // new.
                    isCurrentTokenNew = false;
                }
            }
        }

        /// <summary>
        /// Called when the <see cref="CurrentToken" /> changed.
        /// </summary>
        protected void OnCurrentTokenChanged()
        {
            // Raised on every assignment, even when the same token is assigned again.
            CurrentTokenChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called when the type supporting of the port changed.
        /// </summary>
        protected void OnSupportedDataTypeChanged()
        {
            SupportedDataTypeChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets the data type which this port accepts as input data type.
        /// </summary>
        public virtual Type SupportedDataType
        {
            get => selectedType;

            // Only connection code inside the library changes the selected type.
            internal set
            {
                // Setting an equal type raises no event.
                if (selectedType == value) return;
                selectedType = value;
                OnSupportedDataTypeChanged();
            }
        }

        /// <summary>
        /// Gets the connection count.
        /// </summary>
        /// <value>
        /// The connection count.
        /// </value>
        public override int ConnectionCount => connectedOutPort == null ? 0 : 1;


        /// <summary>
        /// Gets the <see cref="OutPort" /> this port is currently connected to.
        /// It may change by calling <see cref="Disconnect" /> or <see cref="TryConnect" />.
        /// It is <c>null</c> if not connected.
        /// </summary>
        public virtual OutPort ConnectedOutPort => connectedOutPort;

        /// <summary>
        /// Gets a value indicating whether this in port can have a queue.
        /// </summary>
        /// <value>
        /// <c>true</c> if this in port can have a queue; otherwise, <c>false</c>.
        /// </value>
        public virtual bool CanHaveQueue
        {
            get => queueable;
            set
            {
                queueable = value;
                // Turning this off also drops an existing queue together with its pending tokens.
                if (!queueable) HasQueue = false;
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether this port has a queue.
        /// </summary>
        /// <value>
        /// <c>true</c> if this port has a queue; otherwise, <c>false</c>.
        /// </value>
        /// <exception cref="InvalidOperationException" />
        public virtual bool HasQueue
        {
            get => queue != null;
            set
            {
                if (value)
                {
                    // Enabling a queue on a port that cannot have one throws. Enabling it again
                    // keeps the existing queue and its tokens.
                    if (!queueable)
                        throw new InvalidOperationException(Resources.InPort_QueueAllowed);

                    queue ??= new Queue<Token>();
                }
                else
                    queue = null;
            }
        }

        /// <summary>
        /// Gets the number of tokens this in port can store in it queue. 
        /// </summary>
        /// <value>The capacity.</value>
        public int Capacity
        {
            get => capacity;
            // The queue is not trimmed here. A queue already longer than the new capacity keeps
            // its length, because each enqueue then drops one token.
            set => capacity = value;
        }

        /// <summary>
        /// Gets a value indicating whether this in port is mandatory.
        /// </summary>
        /// <value>
        /// <c>true</c> if this in port is mandatory; otherwise, <c>false</c>.
        /// </value>
        public bool IsMandatory
        {
            get => isMandatory;
            set => isMandatory = value;
        }

        /// <summary>
        /// Gets the current token of this in port.
        /// This token is used by the node that owns this <see cref="InPort" />.
        /// </summary>
        /// <value>The current token.</value>
        public virtual Token CurrentToken
        {
            get => currentToken;

            // Private, so only UpdateToken and PrepareNextToken change the current token.
            private set
            {
                currentToken = value;
                OnCurrentTokenChanged();
            }
        }

        /// <summary>
        /// Gets the current value.
        /// </summary>
        /// <remarks>
        /// This method does not check the state of the current
        /// token. If the current token state is not set, this
        /// method returns the given <paramref name="def" />
        /// as default value.
        /// </remarks>
        /// <typeparam name="T">The type of the return value.</typeparam>
        /// <param name="def">The default value.</param>
        /// <returns>The current value of the <see cref="CurrentToken" />
        /// or the given <paramref name="def" /> when the <see cref="TokenState" />
        /// is <see cref="TokenState.NotSet" />.</returns>
        public virtual T GetCurrentValue<T>(T def)
        {
            // A NotSet token yields def whatever its value.
            if (currentToken.State != TokenState.NotSet)
            {
                // A null value returns def instead of being cast, which keeps unboxing null into a
                // value type from failing.
                if (!typeof(T).IsByRef && currentToken.Value == null)
                {
                    return def;
                }
                // This is a plain cast with no conversion; a value of another type throws
                // InvalidCastException.
                return (T)currentToken.Value;
            }
            return def;
        }

        /// <summary>
        /// Gets the current value.
        /// </summary>
        /// <remarks>
        /// This method does not check the state of the current
        /// token. If the current token state is not set, this
        /// method returns the given <paramref name="def" />
        /// as default value.
        /// </remarks>
        /// <typeparam name="T">The type of the return value.</typeparam>
        /// <param name="def">The default value.</param>
        /// <param name="mustBeValid">
        /// if set to <c>true</c> than only <see cref="TokenState.Valid" /> works.
        /// if set to <c>false</c> than every state except <see cref="TokenState.NotSet" /> works.
        /// </param>
        /// <returns>The current value of the <see cref="CurrentToken" />
        /// or the given <paramref name="def" /> when it does not match with
        /// <paramref name="mustBeValid" />.</returns>
        public virtual T GetCurrentValue<T>(T def, bool mustBeValid)
        {
            // With mustBeValid only Valid qualifies; without it, any state except NotSet does.
            if (mustBeValid ? currentToken.State == TokenState.Valid : currentToken.State != TokenState.NotSet)
            {
                if (!typeof(T).IsByRef && currentToken.Value == null)
                    return def;

                return (T)currentToken.Value;
            }

            return def;
        }

        /// <summary>
        /// Called to store this instance by the given IPropertyWriter.
        /// Store the data you need by using the IPropertyWriter, which abstracts over the format
        /// the data will be stored (so you can store your data XML or as a binary or other stream
        /// of <see cref="object">objects.</see>)
        /// </summary>
        /// <param name="pw">The IPropertyWriter which will handle the storage.</param>
        public override void OnStore(IPropertyWriter pw)
        {
            base.OnStore(pw);

            // Only true is written, so a missing property means no queue.
            if (HasQueue)
                pw.WriteProperty("queued", true);

            // The default is omitted and must match the 100 read back in OnRestore.
            if (capacity != 100)
                pw.WriteProperty("capacity", capacity);

            pw.WriteProperty("updateWithNotSetAtDisconnect", updateWithNotSetAtDisconnect);
        }

        /// <summary>
        /// Called to set this instance by using the data provided by the IPropertyReader.
        /// Restore your data by using the IPropertyReader, which abstracts over the format
        /// the data has been stored (so you can store your data XML or as a binary or other stream
        /// of <see cref="object">objects.</see>)
        /// </summary>
        /// <param name="pr">The IPropertyReader to get the required data.</param>
        public override void OnRestore(IPropertyReader pr)
        {
            base.OnRestore(pr);
            // This only ever enables a queue; it throws if CanHaveQueue is false.
            if (pr.ReadPropertyAsBoolean("queued", false))
                HasQueue = true;

            // Written to the field directly, without touching a queue that already exists.
            capacity = pr.ReadPropertyAsInt32("capacity", 100);
            // A missing entry restores true.
            updateWithNotSetAtDisconnect = pr.ReadPropertyAsBoolean("updateWithNotSetAtDisconnect", true);
        }

        /// <summary>
        /// Returns the name of this port.
        /// </summary>
        /// <returns>The name of this port.</returns>
        public override string ToString() => Resources.InPort + "[" + Name + "]";
    }
}
