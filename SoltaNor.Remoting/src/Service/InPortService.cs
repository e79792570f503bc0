namespace SoltaNor.Remoting.Service
{
    public class InPortService : PortService
    {
        /// <summary>
        /// The cast always succeeds because the constructor accepts only IRemoteInPort.
        /// </summary>
        private IRemoteInPort Port { get { return (IRemoteInPort)port; } }

        internal InPortService(IRemoteInPort port)
            : base(port)
        { }


        /// <summary>
        /// Wert, welcher angibt, ob es sich beim Port um einen Port mit Warteschlange handelt,
        /// oder nicht.
        /// </summary>
        public bool HasQueue
        {
            get { return Port.HasQueue; }
        }
    }
}
