/*
 * Holds the process-wide application context and runtime services in static properties that
 * InitServer fills once. Server instances, which never expire under remoting leases, return those
 * same statics through instance properties so remote clients can reach them. InitServer must run
 * before clients read them, or they get null.
 */
using System;
using System.Runtime.Remoting;

namespace SoltaNor.Remoting.Service
{
    public class SoltaNorsServer : MarshalByRefObject
    {
        public static ApplicationContextService ApplicationContextService { get; private set; }
        public static RuntimeService RuntimeService { get; private set; }
        /// <summary>
        /// Registriert alle benötigten Dienste.
        /// </summary>
        public static void InitServer(IRemoteApplicationContext remoteAppContext, IRemoteRuntime remoteRuntime)
        {
            // Both checks run before anything is assigned, so a second InitServer call throws and
            // leaves the first registration in place.
            if (ApplicationContextService != null)
            {
                throw new InvalidOperationException("Es wurde bereits ein Anwendungskontext für den Server registriert.");
            }

            if (RuntimeService != null)
            {
                throw new InvalidOperationException("Es wurde bereits eine Laufzeitumgebung für den Server registriert.");
            }

            ApplicationContextService = new ApplicationContextService(remoteAppContext);
            RuntimeService = new RuntimeService(remoteRuntime);
        }

        /// <summary>
        /// Gibt keine Lease zurück, so dass das Objekt nicht durch den Lease-Mechanismus freigegeben wird.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }


        /// <summary>
        /// Reads the static property, so every server instance returns the same RuntimeService.
        /// </summary>
        public RuntimeService Runtime
        {
            get
            {
                return RuntimeService;
            }
        }

        public ApplicationContextService ApplicationContext
        {
            get
            {
                return ApplicationContextService;
            }
        }
    }
}
