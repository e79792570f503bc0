namespace SoltaNor.Ext.Remoting.Model
{
    using Nancy;
    using Nancy.Security;

    using SoltaNor.Remoting;
    using SoltaNor.Core;


    /// <summary>
    /// Input-port binding.
    /// </summary>
    public class InPortViewModel : PortBaseViewModel, IRemoteInPort
    {
        /// <summary>
        /// The URL template.
        /// </summary>
        public const string URL_NAME = "inport";

        /// <summary>
        /// Gets internal input port instance.
        /// </summary>
        internal InPort InternalInPort { get { return (InPort)InternalPort; } }

        /// <summary>
        /// Initializes new instance of InPortViewModel class.
        /// </summary>
        /// <param name="currentUser">Current user instance.</param>
        /// <param name="port">Port instance to bind.</param>
        internal InPortViewModel(ICurrentUser currentUser, InPort port) : base(currentUser, port)
        { 
        }

        /// <summary>
        /// The graph ID comes from the port's node's parent (Parent.Parent) and the node ID from
        /// Parent; the runtime segment is always 0.
        /// </summary>
        public override string MyPath
        { 
            get 
            {
                // For graph 3, node 7 and port 2 this appends "runtime/0/graph/3/node/7/inport/2/"
                // to BasePath.
                return BasePath + "runtime/0/graph/" + InternalPort.Parent.Parent.Id + "/node/" + InternalPort.Parent.Id + "/inport/" + InternalPort.Id + "/"; 
            } 
        }

        /// <summary>
        /// Read from the bound port on every access and not stored here.
        /// </summary>
        public bool HasQueue
        {
            get
            {
                return this.InternalInPort.HasQueue;
            }
        }
    }
}
