using System;
using System.Reflection;
using SoltaNor.Model;
using SoltaNor.Persistence;

namespace SoltaNor.Core
{
	
	class FieldInPortExt : IExtension<IPort>, IStorable
	{
		public const string EXT_ID = "DNCore:FieldInPort";
		
		private readonly FieldInfo field;
		
		private InPort port;
		
		public FieldInPortExt(FieldInfo field)
		{
			this.field = field;
		}
		
		private void Port_CurrentTokenUpdate(object sender, EventArgs e)
		{
			Token token = port.CurrentToken;
			// Only valid tokens are copied. Any other state leaves the field at its last value.
			if (token.State == TokenState.Valid)
			{
				// The field belongs to the port's parent node.
				field.SetValue(port.Parent, port.CurrentToken.Value);
			}
		}
		
		public string Id
		{
			get { return (EXT_ID); }
		}
		
		public void AfterAttaching(IPort g) {
			// Ports that are not InPorts are ignored and never subscribed.
			if (g is InPort)
			{
				port = (InPort)g;
				port.CurrentTokenChanged += Port_CurrentTokenUpdate;
			}
		}
		
		public void AfterDetaching(IPort p) {
			// Only the port this extension subscribed to is unhooked. Detaching from any other
			// port changes nothing.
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
