using System;

using Nancy;
using Nancy.Security;
using Nancy.Authentication.Forms;


namespace SoltaNor.Ext.Remoting {
	public class UserDb : IUserMapper
	{
		/// <summary>
		/// Only the admin GUID held by the server context maps to a user; any other identifier
		/// yields null, which Nancy treats as not signed in.
		/// </summary>
		public IUserIdentity GetUserFromIdentifier(Guid identifier, NancyContext context)
		{
			var serverCtx = NancyServerContext.Instance;
			
			// little trick to use the guid as a check method to compare the admin identifier
			if (identifier == serverCtx.AdminGuid){
				// The admin receives the single claim "all".
				return new RemoteUser(serverCtx.Configuration.AdminName, new[] { "all" });
			}
			
			return null;
		}
	}
}
