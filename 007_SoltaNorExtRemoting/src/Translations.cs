using SoltaNor.Remoting;
using SoltaNor.Core;
using SoltaNor.Modelling;
using SoltaNor.Persistence;

namespace SoltaNor.Ext.Remoting {
	internal static class Translations {
		
		/// <summary>
		/// Running maps to Active, and every unlisted state also falls back to Active.
		/// </summary>
		public static RemoteTokenState TranslateTokenState (TokenState state) {
			switch (state) {
				case TokenState.Suspended: return RemoteTokenState.Suspended;
				case TokenState.Running: return RemoteTokenState.Active;
				case TokenState.Completed: return RemoteTokenState.Completed;
				default: return RemoteTokenState.Active;
			}
		}
	}
}
