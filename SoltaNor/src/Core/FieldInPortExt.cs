using System.Reflection;

namespace SoltaNor.Core
{
	/// <summary>
	/// The <see cref="PropertyInPortExt"/> of an in port declared on a field: valid values are
	/// written into the field.
	/// </summary>
	class FieldInPortExt : PropertyInPortExt
	{
		public FieldInPortExt(FieldInfo field) : base((node, value) => field.SetValue(node, value))
		{
		}
	}
}
