/*
 * Base class for a piece of the application that holds the shared application context. It reads
 * settings through that context, forwards main-form registration and boot messages to it, and
 * supplies its own initialization steps.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SoltaNor.Persistence;

namespace SoltaNor.WinApp
{
	abstract class ApplicationPart : IDisposable
	{
		public ApplicationContext AppContext { get; private set; }
		/// <summary>
		/// Read from AppContext on every access, so this reflects whatever that context holds at
		/// the time.
		/// </summary>
		protected SettingsManager SettingsManager { get { return AppContext.SettingsManager; } }
		protected StartupSettings StartupSettings { get { return AppContext.StartupSettings; } }

		protected ApplicationPart( ApplicationContext appContext ) {
			AppContext = appContext;
		}

		protected void RegisterMainForm( Form mainForm ) {
			AppContext.RegisterMainForm( mainForm );
		}

		protected void SplashMessage( string message ) {
			AppContext.BootMessage( message );
		}

		volatile bool isDisposed;
		public bool IsDisposed { get { return isDisposed; } }
		public void Dispose() {
			if( IsDisposed ){
				return;
			}
			// The flag is set before OnDisposing runs, so a repeated Dispose call returns early.
			isDisposed = true;
			OnDisposing();
		}
		protected virtual  void OnDisposing() {}

		public abstract IEnumerable<InitializationStep> GetInitializationSteps();
	}
}
