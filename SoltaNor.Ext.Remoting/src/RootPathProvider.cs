/*
 * Gives Nancy its root path as the "web" folder under the runtime's configured system path,
 * failing if the shared server context is unset.
 */
using System;
using System.IO;

using Nancy;

namespace SoltaNor.Ext.Remoting{

	class RootPathProvider : IRootPathProvider
	{
		public string GetRootPath()
		{
			var context = NancyServerContext.Instance;
			if (context == null) {
				throw new InvalidOperationException("The server context is not initialized.");
			}
			return Path.Combine(NancyServerContext.Instance.Runtime.Configuration.SystemPath, "web");
		}
	}
}
