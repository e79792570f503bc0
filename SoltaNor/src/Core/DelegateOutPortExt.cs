using System;
using System.Reflection;
using SoltaNor.Model;
using SoltaNor.Persistence;

namespace SoltaNor.Core
{
	/// <summary>
	/// Binds an <see cref="OutPortHandler{T}"/> field of a node to its out port: the field gets
	/// a delegate that sends the token with <see cref="OutPort.UpdateToken(Token)"/>.
	/// </summary>
	class DelegateOutPortExt : IExtension<IPort>
	{
		public const string EXT_ID = "DNCore:DelegateOutPort";

		private readonly FieldInfo field;

		private INode node;

		public DelegateOutPortExt(FieldInfo field)
		{
			this.field = field;
		}

		public string Id
		{
			get { return (EXT_ID); }
		}

		public void AfterAttaching(IPort p)
		{
			if (p is OutPort)
			{
				node = p.Parent;
				MethodInfo update = typeof(OutPort).GetMethod("UpdateToken", new[] { typeof(Token) });
				field.SetValue(node, Delegate.CreateDelegate(field.FieldType, p, update));
			}
		}

		public void AfterDetaching(IPort p)
		{
			// The port may have left its node already, so the node kept on attaching is cleared.
			if (node != null)
				field.SetValue(node, null);
			node = null;
		}

		public void OnStore(IPropertyWriter pw) { }

		public void OnRestore(IPropertyReader pr) { }

		public void AfterRestoring() { }

		public bool IsUsingStorage { get { return (false); } }
	}
}
