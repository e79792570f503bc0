/*
 * Sets up the remoting server: construction initialises the shared server with view models
 * wrapping the application context and runtime, and StartServer then applies remoting settings
 * from the app domain's configuration file and opens a WCF host for SoltaNorsApp.
 */
using System;
using System.ServiceModel;

using SoltaNor.Core;
using SoltaNor.Remoting;

using SoltaNor.Ext.Remoting.Model;

namespace SoltaNor.Ext.Remoting {
	public class ServerContext{
		private readonly IApplicationContext appContext;
		private readonly IRuntime runtime;
		
		private ServiceHost serviceHost;
		
		public ServerContext(IApplicationContext appContext, IRuntime runtime) {
			this.appContext = appContext;
			this.runtime = runtime;
			
			SoltaNor.Remoting.Service.SoltaNorsServer.InitServer(
				new ApplicationContextViewModel(null, appContext),
				new RuntimeViewModel(null, runtime)
			);
		}
		
		public void StartServer(){
			string configFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
			
			// The second argument, false, turns off the ensureSecurity check.
			System.Runtime.Remoting.RemotingConfiguration.Configure(configFile, false);
			serviceHost = new ServiceHost(typeof(SoltaNorsApp));
			serviceHost.Open();
		}
		
		
		public void StopServer(){
		}
	}
}
