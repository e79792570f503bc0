namespace SoltaNor.Ext.Remoting.Model
{
    using Nancy;
    using Nancy.Security;

    using SoltaNor.Remoting;
    using SoltaNor.Core;


    /// <summary>
    /// Output-port binding.
    /// </summary>
    public class OutPortViewModel : PortBaseViewModel, IRemoteOutPort
    {
        /// <summary>
        /// The URL template.
        /// </summary>
        public const string URL_NAME = "outport";

        /// <summary>
        /// Gets internal output port instance.
        /// </summary>
        internal OutPort InternalOutPort { get { return (OutPort)InternalPort; } }

        /// <summary>
        /// Initializes new instance of OutPortViewModel class.
        /// </summary>
        /// <param name="currentUser">Current user instance.</param>
        /// <param name="port">Port instance to bind.</param>
        internal OutPortViewModel(ICurrentUser currentUser, OutPort port) : base(currentUser, port)
        { 
        }

        /// <summary>
        /// Gets the fully qualified URL of port.
        /// </summary>
        public override string MyPath
        { 
            get 
            {
                // This has the same layout as the input port, but the "outport" segment matches
                // URL_NAME. Graph 3, node 7 and port 2 give "runtime/0/graph/3/node/7/outport/2/"
                // after BasePath.
                return BasePath + "runtime/0/graph/" + InternalPort.Parent.Parent.Id + "/node/" + InternalPort.Parent.Id + "/outport/" + InternalPort.Id + "/"; 
            } 
        }

        /// <summary>
        /// Fire the output port.
        /// </summary>
        public void Fire()
        { 
            // A disposed binding never fires the runtime port; it throws ObjectDisposedException
            // naming the port's address instead.
            if(IsDisposed)
                throw new System.ObjectDisposedException(InternalPort.GetAddress());
            InternalOutPort.Fire();
        }
    }
}
