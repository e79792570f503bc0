/*
 * Holds a command string that only the class itself can set.
 */
namespace SoltaNor.Ext.Remoting.Model
{
	internal class CommandModel
	{
		public string Command { get; private set; }
	}
}
