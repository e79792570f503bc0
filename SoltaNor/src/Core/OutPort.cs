using System;
using System.Collections.Generic;
using SoltaNor.Properties;

namespace SoltaNor.Core
{
    #region documentation

    /// <summary>
    /// Represents an out port to send data to connected in ports.
    /// </summary>
    /// <remarks>
    /// This type is not thread safe. See remarks at
    /// <see cref="DGProject" />.
    /// </remarks>
    /// <seealso cref="IOutPortDataTypeProvider" />
    #endregion

    public class OutPort : Port
    {
        #region Fields

        /// <summary>
        /// Holds the constructor type, and is overwritten with the provider's type on each provider
        /// change event.
        /// </summary>
        private Type supportedType;
        private IOutPortDataTypeProvider dataTypeProvider;
        private CompatibilityChecker<InPort> compChecker;
        /// <summary>
        /// Holds each in port's ConnectionEndPoint, not necessarily the port object that was passed
        /// in.
        /// </summary>
        private readonly List<InPort> connectedInPorts = [];
        /// <summary>
        /// Only adding, removing and the Fire loop take this lock; other reads of the list do not.
        /// </summary>
        private readonly object inPortsSyncRoot = new();

        /// <summary>
        /// Null while no handler is attached, so Fire skips the dispatch.
        /// </summary>
        private List<FireHandler> firedHandler;
        /// <summary>
        /// Starts true, so a new port expects a first Fire.
        /// </summary>
        private bool needToFire = true;

        #endregion

        #region events

        public event EventHandler TypeSupportChanged;
        public event FireHandler Fired
        {
            add
            {
                // Duplicates are allowed, and a handler added twice runs twice per Fire.
                firedHandler ??= [];
                firedHandler.Add(value);
            }
            remove
            {
                // Removing a handler from a port that has none is ignored.
                if (firedHandler == null)
                    return;

                firedHandler.Remove(value);
                if (firedHandler.Count == 0)
                    firedHandler = null;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="OutPort" /> class
        /// and defines the supported type.
        /// </summary>
        /// <param name="parent">
        /// The parent <see cref="INode" /> of this
        /// new instance <see cref="INode.Children" />.
        /// May be <c>null</c> but then it's your responsibility that
        /// getting the parent is undefined.</param>
        /// <param name="name">The name of the out port.</param>
        /// <param name="dataType">
        /// Defines which type can be emitted onto this out port.
        /// </param>
        public OutPort(INode parent, string name, Type dataType)
            : base(parent, name) => supportedType = dataType;

        /// <summary>
        /// Initializes a new instance of the <see cref="OutPort" /> class.
        /// </summary>
        /// <param name="parent">The parent <see cref="INode" /> of this
        /// new instance <see cref="INode.Children" />.
        /// May be <c>null</c> but then it's your responsibility that
        /// getting the parent is undefined.</param>
        /// <param name="name">The name of the out port.</param>
        public OutPort(INode parent, string name)
            : this(parent, name, (Type)null)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="OutPort" />
        /// class and attaches the given <see cref="IOutPortDataTypeProvider" />
        /// to this port.
        /// </summary>
        /// <param name="parent">The parent <see cref="INode" /> of this
        /// new instance <see cref="INode.Children" />.
        /// May be <c>null</c> but then it's your responsibility that
        /// getting the parent is undefined.
        /// </param>
        /// <param name="name">The name of the out port.</param>
        /// <param name="typeProvider">
        /// The data type provider to attach to.
        /// This defines which data type can be emitted onto this out port.
        /// Must not be <c>null</c>.
        /// </param>
        public OutPort(INode parent, string name, IOutPortDataTypeProvider typeProvider)
            : this(null, name, (Type)null)
        {
            // Same order as in InPort: the provider is attached before the port joins its parent's
            // Children.
            DataTypeProvider = typeProvider;

            if (parent != null)
                parent.Children.Add(this);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the data type this <see cref="OutPort" /> can send.
        /// You should use this for checking purposes only.
        /// </summary>
        public virtual Type SupportedType => dataTypeProvider == null ? supportedType : dataTypeProvider.SupportedDataType;

        /// <summary>
        /// Gets or sets the data type provider.
        /// </summary>
        /// <value>
        /// The data type provider.
        /// </value>
        public IOutPortDataTypeProvider DataTypeProvider
        {
            get => dataTypeProvider;
            set
            {
                // Setting the same provider again raises nothing.
                if (dataTypeProvider == value)
                    return;

                if (dataTypeProvider != null)
                    dataTypeProvider.SupportedDataTypeChanged -= dataTypeProvider_SupportedDataTypeChanged;

                dataTypeProvider = value;

                if (dataTypeProvider != null)
                    dataTypeProvider.SupportedDataTypeChanged += dataTypeProvider_SupportedDataTypeChanged;

                // Passing true resets the current token to NotSet when its value no longer fits
                // the new type.
                NotifyTypeSupportChanged(true);
            }
        }

        private void dataTypeProvider_SupportedDataTypeChanged(object sender, EventArgs e)
        {
            var otp = (IOutPortDataTypeProvider)sender;
            // The cached type becomes SupportedType again if the provider is later detached.
            supportedType = otp.SupportedDataType;
            NotifyTypeSupportChanged(true);
        }

        #endregion Properties

        #region methods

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
            if (port == null)
                throw new ArgumentNullException(nameof(port));

            if (IsConnectableTo(port, out Type typeSelection))
            {
                try
                {
                    Connect((InPort)port, typeSelection);
                    return true;
                }
                catch (Exception ex)
                {
                    // Exceptions thrown while connecting are traced as 521 and reported as false.
                    TraceError(521, Resources.OutPort_TryConnectException, ex);
                }
            }

            return false;
        }

        /// <summary>
        /// Connects this out port to the specified destination port.
        /// This method should not be used outside this library.
        /// It is used by the run-time of <see cref="InPort" /> and
        /// the <see cref="IParent{TSelf, TChild}">graph</see>.
        /// Please use only <see cref="TryConnect" /> or methods from the
        /// <see cref="IParent{TSelf, TChild}">graph</see>.
        /// </summary>
        /// <param name="iP">The in port.</param>
        /// <param name="typeSelection">The type selection.</param>
        public void Connect(InPort iP, Type typeSelection)
        {
            // Order of steps: record the link, let the in port drop any older source, update the
            // count, push the current token, then activate the receiving node.
            lock (inPortsSyncRoot)
            {
                // Disconnect removes the same ConnectionEndPoint, so both must use it for the list
                // to stay consistent.
                connectedInPorts.Add(iP.ConnectionEndPoint);
            }
            // If iP was already connected to this port, this disconnects it from this port first,
            // which removes one of the two list entries and leaves one.
            iP.InternalConnect(this, typeSelection);
            TraceVerbose(501, Resources.Port_Connected + "\n" + Resources.simple_from + " " + Parent + " " + this + "\n" +
                                 Resources.simple_to + " " + iP.Parent + " " + iP);

            // Counted after InternalConnect, so a disconnect from this same port is already
            // reflected.
            OnConnectionChange(connectedInPorts.Count);
            // InPort.InternalConnect tells its own graph; this graph is told only when that is another
            // one (an in port wrapped by NSubGraph).
            INode endNode = iP.ConnectionEndPoint.Parent;
            if (Parent != null && Parent.Graph != null && (endNode == null || endNode.Graph != Parent.Graph))
                Parent.Graph.OnConnectionAffected(iP, this, ConnectionEventTyp.Created);
            // The new receiver gets the current token via ReadCopy at once, without waiting for a
            // Fire.
            iP.UpdateToken(ReadCopy);
            // iP.Parent is used without a check, so the in port needs a parent.
            iP.Parent.Activate();
        }

        /// <summary>
        /// Disconnects this out port from the specified in port.
        /// This method should not be used outside this library.
        /// It is used by the run-time of <see cref="InPort" /> and
        /// the <see cref="IParent{TSelf, TChild}">graph</see>.
        /// Please use only <see cref="InPort.Disconnect" /> (or similar like
        /// <see cref="DisconnectAll" />) or methods from the
        /// <see cref="IParent{TSelf, TChild}">graph</see>.
        /// </summary>
        /// <param name="iP">The in port.</param>
        public void Disconnect(InPort iP)
        {
            lock (inPortsSyncRoot)
            {
                connectedInPorts.Remove(iP.ConnectionEndPoint);
            }
            iP.InternalDisconnect();
            TraceVerbose(
                502,
                Resources.OutPort_Disconnect_TraceMsg + Environment.NewLine + Resources.simple_from + " " + Parent + " " + this + Environment.NewLine +
                Resources.simple_to + " " + iP.Parent + " " + iP);

            // The count is taken after the removal. The graph is told only when this port's parent
            // belongs to one.
            OnConnectionChange(connectedInPorts.Count);
            if (Parent != null && Parent.Graph != null)
                Parent.Graph.OnConnectionAffected(iP, this, ConnectionEventTyp.Destroyed);
        }

        /// <summary>
        /// Disconnects this out port from each connected in port.
        /// </summary>
        public void DisconnectAll()
        {
            // A copy is iterated because Disconnect removes entries from connectedInPorts.
            var targetPorts = new List<InPort>();
            targetPorts.AddRange(connectedInPorts);
            foreach (InPort iP in targetPorts)
            {
                Disconnect(iP);
            }
        }


        /// <summary>
        /// Notifies the ports that the supported types may have been changed.
        /// You usually need not call this method as it is called by
        /// some properties and methods setting the supported
        /// or possibly supported types.
        /// You can use this method if some other object alters the
        /// type supporting situation not affecting other data types.
        /// </summary>
        /// <param name="resetReadCopy">if set to <c>true</c> then the
        /// current token will be reset to <see cref="TokenState.NotSet" /> if
        /// it is not already and the token value does not match any more with
        /// the new state.</param>
        public void NotifyTypeSupportChanged(bool resetReadCopy)
        {
            if (resetReadCopy)
            {
                Token curToken = ReadCopy;
                // Only a token that has a state and a value can stop matching. A null
                // SupportedType resets any such token; a change from string to int while "a" is
                // held sends NotSet.
                if (curToken.State != TokenState.NotSet && curToken.Value != null)
                {
                    if (SupportedType == null || !SupportedType.IsAssignableFrom(ReadCopy.Value.GetType()))
                    {
                        // OnUpdate is called directly, so NeedToFire is left unchanged.
                        OnUpdate(new Token(TokenState.NotSet));
                    }
                }
            }

            if (connectedInPorts.Count > 0)
            {
                // A copy is iterated because Disconnect and Connect modify the list.
                var targetPorts = new List<InPort>();
                targetPorts.AddRange(connectedInPorts);
                foreach (InPort iP in targetPorts)
                {
                    if (InternalIsConnectableTo(iP, out Type type))
                    {
                        // Only ports whose selected type changes are reconnected.
                        if (type != iP.SupportedDataType)
                        {
                            // Disconnect first clears the old type and may push NotSet. Connect
                            // then sets the new type, resends the token and activates the node.
                            // The graph sees a Destroyed event and then a Created one.
                            Disconnect(iP);
                            Connect(iP, type);
                        }
                    }
                }
            }

            // Raised only after all reconnections are done.
            TypeSupportChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Updates the token with given token.
        /// All connected ports will receive a copy of the given token.
        /// </summary>
        /// <param name="token">The token to set.</param>
        public void UpdateToken(Token token)
        {
            OnUpdate(token);
            // Set after OnUpdate, so NeedToFire stays true until the next Fire.
            needToFire = true;
        }

        /// <summary>
        /// Updates the token with given value.
        /// All connected ports will receive token of the valid value.
        /// </summary>
        /// <param name="value">The value to set.</param>
        public void UpdateToken(object value)
        {
            OnUpdate(new Token(value));
            needToFire = true;
        }

        /// <summary>
        /// Updates the token with given value.
        /// All connected ports will receive a copy of the given token.
        /// </summary>
        /// <param name="value">The value to send.</param>
        /// <param name="stream">The stream (a serial dimension).</param>
        /// <param name="index">The index (the place within the stream).</param>
        public void UpdateToken(object value, Stream stream, long index)
        {
            OnUpdate(new Token(value, stream, index));
            needToFire = true;
        }


        /// <summary>
        /// Updates the token and sends given state.
        /// All connected ports will receive a copy of the given token.
        /// null will be sent as value.
        /// </summary>
        /// <param name="state">The state.</param>
        public void UpdateToken(TokenState state)
        {
            OnUpdate(new Token(state));
            needToFire = true;
        }

        /// <summary>
        /// Updates the token with given value.
        /// All connected ports will receive a copy of the given token.
        /// null will be sent as value.
        /// </summary>
        /// <param name="state">The state.</param>
        /// <param name="stream">The stream (a serial dimension).</param>
        /// <param name="index">The index (the place within the stream).</param>
        public void UpdateToken(TokenState state, Stream stream, long index)
        {
            OnUpdate(new Token(state, stream, index));
            needToFire = true;
        }

        /// <summary>
        /// Updates the token with given value and state.
        /// All connected ports will receive a copy of the given token.
        /// </summary>
        /// <param name="value">The value to set.</param>
        /// <param name="state">The state.</param>
        public void UpdateToken(object value, TokenState state)
        {
            OnUpdate(new Token(value, state));
            needToFire = true;
        }


        /// <summary>
        /// Updates the token with given value and state.
        /// All connected ports will receive a copy of the given token.
        /// </summary>
        /// <param name="value">The value to set.</param>
        /// <param name="state">The state.</param>
        /// <param name="stream">The stream (a serial dimension).</param>
        /// <param name="index">The index (the place within the stream).</param>
        public void UpdateToken(object value, TokenState state, Stream stream, long index)
        {
            OnUpdate(new Token(value, state, stream, index));
            needToFire = true;
        }

        /// <summary>
        /// Updates the token with not set state.
        /// All connected ports will receive a copy of the given token.
        /// </summary>
        public void UpdateTokenNotSet()
        {
            OnUpdate(new Token(TokenState.NotSet));
            needToFire = true;
        }

        /// <summary>
        /// Updates the token with not set state.
        /// All connected ports will receive a copy of the given token.
        /// </summary>
        /// <param name="stream">The stream (a serial dimension).</param>
        /// <param name="index">The index (the place within the stream).</param>
        public void UpdateTokenNotSet(Stream stream, long index)
        {
            OnUpdate(new Token(TokenState.NotSet, stream, index));
            needToFire = true;
        }

        /// <summary>
        /// Fires this out port.
        /// All connected in ports will receive a copy of the current
        /// token of the out port.
        /// When inheriting this class you should not call this method
        /// if the node is not (recursively) activated
        /// (see <see cref="NeedToFire" />).
        /// </summary>
        public void Fire()
        {
            // The in ports update while the lock is held. Their updates must not connect or
            // disconnect this port, because List.ForEach throws if the list changes during the
            // loop.
            lock (inPortsSyncRoot)
            {
                connectedInPorts.ForEach(iP => iP.UpdateToken(ReadCopy));
            }

            // Cleared before the handlers run, so they already see NeedToFire as false.
            needToFire = false;

            // Handlers run outside the lock. They must not add or remove Fired handlers during
            // this call, since ForEach rejects changes to the list.
            firedHandler?.ForEach(handler => handler(this, ReadCopy));
        }

        /// <summary>
        /// Gets the connection count.
        /// </summary>
        /// <value>
        /// The connection count.
        /// </value>
        public override int ConnectionCount => connectedInPorts.Count;

        /// <summary>
        /// Gets the connection datatype if this port could be connected to a
        /// given <see cref="IPort" />.
        /// </summary>
        /// <param name="port">The port potential connecting port.</param>
        /// <param name="possibleTypeSelection">The <see cref="Type" /> selection if connectable, otherwise <c>null</c>.</param>
        /// <returns>The port which will be used if <see cref="TryConnect" /> is called.</returns>
        public override bool IsConnectableTo(IPort port, out Type possibleTypeSelection)
        {
            if (port is InPort inPort)
                return InternalIsConnectableTo(inPort, out possibleTypeSelection);

            possibleTypeSelection = null;
            return false;
        }

        /// <summary>
        /// Gets or sets the compatibility checker.
        /// </summary>
        /// <value>
        /// The compatibility checker.
        /// </value>
        public virtual CompatibilityChecker<InPort> CompatibilityChecker
        {
            get => compChecker;
            set => compChecker = value;
        }

        internal virtual bool InternalIsConnectableTo(InPort iP, out Type typeSelection)
        {
            // Precedence is this port's checker, then the in port's checker, then the default
            // match. A checker's answer is final.
            if (compChecker != null)
                return compChecker(iP, out typeSelection);

            if (iP.CompatibilityChecker != null)
                return iP.CompatibilityChecker(this, out typeSelection);

            return DataTypeTools.MatchConnectionDataType(iP, this, out typeSelection);
        }

        /// <summary>
        /// Gets the ports which are connected.
        /// </summary>
        public virtual InPort[] ConnectedPorts => connectedInPorts.ToArray();

        /// <summary>
        /// Gets if this port needs to fire.
        /// Relavant if inheriting from OutPort.
        /// If inheriting you should not call 'Fire' if
        /// NeedToFire is false.
        /// Calling 'UpdateToken' sets it to true,
        /// calling 'Fire' sets it to false.
        /// </summary>
        /// <seealso cref="NeedToFire"/>
        public virtual bool NeedToFire => needToFire;

        /// <summary>
        /// Returns the name of this port.
        /// </summary>
        /// <returns>The name of this port.</returns>
        public override string ToString() => Resources.OutPort + "[" + Name + "]";

        #endregion methods
    }
}
