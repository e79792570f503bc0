using System;
using SoltaNor.Core.Nodes;

namespace SoltaNor.Core
{
	/// <summary>
	/// 	Provides the file of the module involved in an event.
	/// </summary>
	public class ModuleEventArgs : EventArgs
	{
		/// <summary>
		/// 	Creates a new instances of this event args class.
		/// </summary>
		/// <param name="moduleFile">full filename of the graph file</param>
		public ModuleEventArgs(string moduleFile) {
			// Full file name of the module's graph file.
			ModuleFile = moduleFile;
		}

		/// <summary>
		/// 	Returns the complete graph file name.
		/// </summary>
		public string ModuleFile { get; private set; }
	}
}
