/*
 * Remotable wrapper that hands script text to the injected application context and returns its
 * string result unchanged.
 */
using System;

namespace SoltaNor.Remoting
{
    public class ApplicationContextService : MarshalByRefObject
    {
        private readonly IRemoteApplicationContext appContext;

        public ApplicationContextService(IRemoteApplicationContext appContext)
        {
            this.appContext = appContext;
        }


        public string ExecuteScript(string script)
        {
            return appContext.ExecuteScript(script);
        }
    }
}
