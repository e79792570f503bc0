/*
 * Holds the remoting settings (port, host, application name, admin credentials, diagnostics switch
 * and password) and persists them through the IStorable hooks. OnRestore reads each key with its
 * DEFAULT_ constant as fallback, and OnStore writes only values that differ from those constants,
 * so a value equal to its default is never stored and comes back on restore from the fallback.
 */
using SoltaNor;
using SoltaNor.Persistence;

namespace SoltaNor.Ext.Remoting {
	public class RemoteConfiguration: IStorable {
		
		public const int DEFAULT_PORT = 17488;
		/// <summary>
		/// A null default means OnStore writes appName for any non-null value, even an empty
		/// string.
		/// </summary>
		public const string DEFAULT_APPNAME = null;
		public const string DEFAULT_HOSTNAME = "localhost";
		public const string DEFAULT_ADMINNAME = "admin";
		public const string DEFAULT_ADMINPASSWORD = null;
		public const bool DEFAULT_ISDIAGNOSTICSACTIVE = false;
		public const string DEFAULT_DIGNOSTICSPASSWORD = null;
		
		
		public int Port { get; set; }
		public string AppName { get; set; }
		public string HostName { get; set; }
		
		public string AdminName { get; set; }
		public string AdminPassword { get; set; }
		
		public bool IsDiagnosticsActive { get; set; }
		public string DiagnosticsPassword { get; set; }
		
		public void OnRestore (IPropertyReader pr)
		{
			Port = pr.ReadPropertyAsInt32("port", DEFAULT_PORT);
			AppName = pr.ReadPropertyAsString("appName", DEFAULT_APPNAME);
			HostName = pr.ReadPropertyAsString("hostName", DEFAULT_HOSTNAME);
			
			AdminName = pr.ReadPropertyAsString("adminName", DEFAULT_ADMINNAME);
			AdminPassword = pr.ReadPropertyAsString("adminPassword", DEFAULT_ADMINPASSWORD);
			
			IsDiagnosticsActive = pr.ReadPropertyAsBoolean("diagnosticsActive", DEFAULT_ISDIAGNOSTICSACTIVE);
			DiagnosticsPassword = pr.ReadPropertyAsString("diagnosticsPassword", DEFAULT_DIGNOSTICSPASSWORD);
		}
		
		public void OnStore (IPropertyWriter pw)
		{
			if (Port != DEFAULT_PORT)
			pw.WriteProperty("port", Port);
			
			if (AppName != DEFAULT_APPNAME)
			pw.WriteProperty("appName", AppName);
			
			if (HostName != DEFAULT_HOSTNAME)
			pw.WriteProperty("hostName", HostName);
			
			if (AdminName != DEFAULT_ADMINNAME)
			pw.WriteProperty("adminName", AdminName);
			
			if (AdminPassword != DEFAULT_ADMINPASSWORD)
			pw.WriteProperty("adminPassword", AdminPassword);
			
			if (IsDiagnosticsActive != DEFAULT_ISDIAGNOSTICSACTIVE)
			pw.WriteProperty("diagnosticsActive", IsDiagnosticsActive);
			
			// String != compares by value, so a password equal to the default (null) is left out
			// and any set password is written.
			if (DiagnosticsPassword != DEFAULT_DIGNOSTICSPASSWORD)
			pw.WriteProperty("diagnosticsPassword", DiagnosticsPassword);
		}
	}
}
