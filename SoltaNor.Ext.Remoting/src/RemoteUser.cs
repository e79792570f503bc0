/*
 * Nancy user identity carrying a user name and claim list; params lets callers pass claims as
 * separate arguments or one array.
 */
using System.Collections.Generic;


namespace SoltaNor.Ext.Remoting{
	using Nancy.Security;
	
	public class RemoteUser : IUserIdentity {
		
		public RemoteUser(string userName, params string[] claims){
			UserName = userName;
			Claims = claims;
		}

		public string UserName { get; set; }
	
		public IEnumerable<string> Claims { get; set; }
	}
}
