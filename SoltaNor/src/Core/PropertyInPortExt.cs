/*
 * Links a node property to an input port. Once the extension is attached to an InPort, each change
 * of the port's current token that has a Valid state writes the token's value into the port's
 * parent node through a setter delegate. Detaching from that same port unsubscribes and clears it,
 * and the storage methods keep nothing.
 */
using System;
using System.Reflection;
using SoltaNor.Model;
using SoltaNor.Persistence;

namespace SoltaNor.Core
{
	
	class PropertyInPortExt : IExtension<IPort>, IStorable
	{
		public const string EXT_ID = "DNCore:PropertyInPort";
		
		private readonly Action<object, object> setValue;
		
		private InPort port;
		
		public PropertyInPortExt(PropertyInfo property) : this((node, value) => property.SetValue(node, value, null))
		{
		}

		/// <summary>
		/// Copies the valid values into the member that <paramref name="setValue"/> writes on the node.
		/// </summary>
		protected PropertyInPortExt(Action<object, object> setValue)
		{
			this.setValue = setValue;
		}
		
		private void Port_CurrentTokenUpdate(object sender, EventArgs e)
		{
			Token token = port.CurrentToken;
			// Tokens in any other state are ignored, so the node keeps its last valid value.
			if (token.State == TokenState.Valid)
			{
				setValue(port.Parent, port.CurrentToken.Value);
			}
		}
		
		public string Id
		{
			get { return (EXT_ID); }
		}
		
		public void AfterAttaching(IPort g) {
			// Ports that are not InPorts are ignored, and the extension then stays inactive.
			if (g is InPort)
			{
				port = (InPort)g;
				port.CurrentTokenChanged += Port_CurrentTokenUpdate;
			}
		}
		
		public void AfterDetaching(IPort p) {
			if (p == port)
			{
				port.CurrentTokenChanged -= Port_CurrentTokenUpdate;
				port = null;
			}
		}

		public void OnStore(IPropertyWriter pw) { }
		
		public void OnRestore(IPropertyReader pr) { }
		
		public void AfterRestoring() { }
		
		public bool IsUsingStorage { get { return (false); } }
	}
}
