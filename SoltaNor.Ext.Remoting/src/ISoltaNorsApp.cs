/*
 * WCF service contract exposing one operation that takes a script string and returns a string.
 */
using System.ServiceModel.Channels;
using System.ServiceModel;
using System.ServiceModel.Description;

// definitions of service contracts.

namespace SoltaNor.Ext.Remoting {
	[ServiceContract]
	public interface ISoltaNorsApp {
		
		[OperationContract]
		string ExecuteScript(string script);
	}
}
