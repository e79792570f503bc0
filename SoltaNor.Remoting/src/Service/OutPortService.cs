namespace SoltaNor.Remoting.Service
{
    public class OutPortService : PortService
    {
        /// <summary>
        /// The cast always succeeds because the constructor accepts only IRemoteOutPort.
        /// </summary>
        private IRemoteOutPort Port { get { return (IRemoteOutPort)port; } }

        internal OutPortService(IRemoteOutPort port)
            : base(port)
        { }


        /// <summary>
        /// Löst die Simulation des Ports aus.
        /// </summary>
        public void Fire()
        {
            Port.Fire();
        }
    }
}
