using System;
using System.Diagnostics;
using SoltaNor.Persistence;
using SoltaNor.Properties;

namespace SoltaNor.Core
{
    public abstract class Port : SoltaNor.Model.ChildObject<INode, IPort>, IPort
    {
        // Default value of the extra attribute "superPort" 
        // for persistence
        private const bool SUPER_PORT_DEFAULT_VALUE = false;
        // Persistence name of the attribute "superPort"
        private const string SUPER_PORT_PERSISTENCE_NAME = "superPort";

        // Default value of the extra attribut "SuperName"
        // for persistence
        private const string SUPER_NAME_DEFAULT_VALUE = "port";
        // Persistence name of the attribute "SuperName"
        private const string SUPER_NAME_PERSISTENCE_NAME = "superName";

        // Default value of the extra attribut "SuperSortIndex"
        // for persistence
        private const int SUPER_SORT_INDEX_VALUE = 0;
        // Persistence name of the attribute "SuperSortIndex"
        private const string SUPER_SORT_INDEX_NAME = "superSortIndex";


        #region Construction and Destruction

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="parent">The node to which this instance is associated.</param>
        /// <param name="name">The name for this instance.</param>
        /// <remarks>
        /// <para>If <paramref name="parent"/> is not a null reference, the <see cref="Port"/> 
        /// automatically attaches itself to it.</para>
        /// </remarks>
        protected Port(INode parent, string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");
            
            // Assigned before the node is set, so name validation cannot depend on the parent.
            Name = name;
            SuperName = SUPER_NAME_DEFAULT_VALUE;

            // Adding to Children is expected to set Parent; this constructor never assigns Parent
            // itself.
            if (parent != null)
                parent.Children.Add(this);
        } 

        #endregion Construction and Destruction

        #region IPort Members

        protected override string NameDefaultValue
        {
            get { return Resources.Port_Name_Default; }
        }

        public abstract bool IsConnectableTo(IPort port, out System.Type possibleTypeSelection);

        public abstract bool TryConnect(IPort port);

        public abstract int ConnectionCount { get; }

        /// <summary>
        /// Raised when a new token is sent through this port.
        /// </summary>
        public event TokenUpdateHandler TokenUpdate;

        /// <summary>
        /// Raised when the number of connections changes.
        /// </summary>
        public event ConnectionChangedHandler ConnectionChange;
        #endregion

        /// <summary>
        /// Starts as a token in the NotSet state, so ReadCopy, CurrentTokenState and
        /// CurrentTokenValue can be read before the first update.
        /// </summary>
        private Token readCopy = new Token(TokenState.NotSet);

        /// <summary>
        /// Sends a token to the client responsible for the update.
        /// </summary>
        /// <param name="token">The value that is sent</param>
        protected void OnUpdate(Token token)
        {
            // Stored before the event fires, so handlers that read ReadCopy already see the new
            // token.
            readCopy = token;
            if (TokenUpdate != null)
                TokenUpdate(this, token);
        }

        /// <summary>
        /// Sends the count number of connections to the client responsible for the update.
        /// </summary>
        /// <param name="count">The amount of connections that is sent</param>
        protected void OnConnectionChange(int count)
        {
            if (ConnectionChange != null)
                ConnectionChange(this, count);
        }

        public INode Node
        {
            get { return Parent; }
        }

        public string GetAddress()
        {
            var node = Parent;
            if (node == null)
                return "\\NoRuntime\\NoGraph\\NoNode\\" + Name;
            return node.GetAddress() + @"\" + Name;
        }

        /// <summary>
        /// Gets the last token sent through this port.
        /// </summary>
        public Token ReadCopy
        {
            get { return readCopy; }
        }

        /// <summary>
        /// Gets the current state of the <see cref="ReadCopy"/>.
        /// </summary>
        public TokenState CurrentTokenState
        {
            get
            {
                return readCopy.State;
            }
        }

        /// <summary>
        /// Gets the current value of the property <see cref="ReadCopy"/>.
        /// </summary>
        public object CurrentTokenValue
        {
            get { return readCopy.Value; }
        }

        #region Attributes


        /// <summary>
        /// Returns and sets the state of the Super Flag.
        /// </summary>
        public bool IsSuperPort { get; set; }


        /// <summary>
        /// Returns and sets the letter sequence of the name as given in the Super Graph.
        /// </summary>
        public string SuperName { get; set; }

        /// <summary>
        /// Returns and sets the sort index of the port in the list of the Super Ports in the Super Graph.
        /// </summary>
        public int SuperSortIndex { get; set; }

        #endregion Attributes

        #region Persistence

        /// <summary>
        /// Implementation of <see cref="IStorable"/>.
        /// </summary>
        public override void OnStore(IPropertyWriter pw)
        {
            base.OnStore(pw);
            // Only values that differ from their defaults are written; OnRestore fills in the
            // defaults for missing keys, so both sides must use the same constants.
            if (IsSuperPort)
                pw.WriteProperty(SUPER_PORT_PERSISTENCE_NAME, IsSuperPort);

            if (SuperName != SUPER_NAME_DEFAULT_VALUE)
                pw.WriteProperty(SUPER_NAME_PERSISTENCE_NAME, SuperName);

            if (SuperSortIndex != SUPER_SORT_INDEX_VALUE)
                pw.WriteProperty(SUPER_SORT_INDEX_NAME, SuperSortIndex);
        }

        /// <summary>
        /// Implementation of <see cref="IStorable"/>.
        /// </summary>
        public override void OnRestore(IPropertyReader pr)
        {
            base.OnRestore(pr);
            // These three are read whatever the value of StoreIdentification, unlike the base
            // properties.
            IsSuperPort = pr.ReadPropertyAsBoolean(SUPER_PORT_PERSISTENCE_NAME, SUPER_PORT_DEFAULT_VALUE);
            SuperName = pr.ReadPropertyAsString(SUPER_NAME_PERSISTENCE_NAME, SUPER_NAME_DEFAULT_VALUE);
            SuperSortIndex = pr.ReadPropertyAsInt32(SUPER_SORT_INDEX_NAME, SUPER_SORT_INDEX_VALUE);
        } 
        #endregion Persistence

        private static readonly TraceSource traceSource = new TraceSource("Port");

        public static TraceSource PortTraceSource
        {
            get { return traceSource; }
        }

        protected override TraceSource LocalTrace
        {
            get { return traceSource; }
        }


    }
}
