/*
 * Read-only view of whether a user is logged on and their name.
 */
using SoltaNor.Core;
using SoltaNor.Remoting;
using SoltaNor.Ext.Remoting;

namespace SoltaNor.Ext.Remoting.Model {
	public interface ICurrentUser {
		
		bool IsLoggedOn { get; }
		
		string UserName { get; }
	}
	
}
