using SoltaNor.Remoting;
using SoltaNor.Core;
using SoltaNor.Persistence;

namespace SoltaNor.Ext.Remoting {
	internal static class Translations {
		
		/// <summary>
		/// Each state maps to the remote state of the same name; an unlisted value falls back to Valid.
		/// </summary>
		public static RemoteTokenState TranslateTokenState (TokenState state) {
			switch (state) {
				case TokenState.Invalid: return RemoteTokenState.Invalid;
				case TokenState.Valid: return RemoteTokenState.Valid;
				case TokenState.NotSet: return RemoteTokenState.NotSet;
				default: return RemoteTokenState.Valid;
			}
		}
	}
}
