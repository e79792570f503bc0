/*
 * Forwards script execution to the server's application context service, throwing
 * NotSupportedException when no such service exists.
 */
namespace SoltaNor.Ext.Remoting
{
	using System;
	using SoltaNor.Remoting.Service;

	public class SoltaNorsApp : ISoltaNorsApp
	{
		public string ExecuteScript(string script)
		{
			var appCtxSvc = SoltaNorsServer.ApplicationContextService;
			if (appCtxSvc == null)
				throw new NotSupportedException();
			return appCtxSvc.ExecuteScript(script);
		}

	}
}
