using System;


namespace SoltaNor.Remoting.Service
{
    public class PortService : MarshalByRefObject
    {
        /// <summary>
        /// Protected so that InPortService and OutPortService can cast it to their own port
        /// interface.
        /// </summary>
        protected readonly IRemotePort port;

        internal PortService(IRemotePort port)
        {
            this.port = port;
        }


        public int Id
        {
            get { return port.Id; }
        }

        public string Name
        {
            get { return port.Name; }
        }

        public string Description
        {
            get { return port.Description; }
        }

        public bool IsDisposed
        {
            get { return port.IsDisposed; }
        }


        /// <summary>
        /// Ruft ein boolean-Wert ab, welcher angibt, ob der Port ein SuperPort ist, oder nicht.
        /// </summary>
        public bool IsSuperPort
        {
            get { return port.IsSuperPort; }
        }

        /// <summary>
        /// Ruft den Namen des Superport ab, falls ein Superport existiert.
        /// Andernfalls ist "null" der Rückgabewert.
        /// </summary>
        public string SuperName
        {
            get { return port.SuperName; }
        }

        /// <summary>
        /// Erstellt eine Kopie des nächsten Tokens am Port als <see cref="RemoteToken"/>.
        /// </summary>
        public RemoteToken ReadCopy
        {
            // Forwarded on every access, so each read asks the port for a fresh copy. The struct
            // is serialized to the remote caller by value.
            get { return port.ReadCopy; }
        }

        /// <summary>
        /// Ruft die Anzahl an Verbindungen am Port ab.
        /// </summary>
        public int ConnectionCount
        {
            get { return port.ConnectionCount; }
        }
    }
}
