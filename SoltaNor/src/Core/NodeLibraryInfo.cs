/*
 * Pairs a loaded assembly with where it came from, and shows the assembly's simple name for
 * display and in ToString.
 */
using System.Reflection;

namespace SoltaNor.Core {
    public class NodeLibraryInfo {
        public Assembly Assembly { get; private set; }
        public NodeLibraryOrigin Origin { get; private set; }

        /// <summary>
        /// The constructor does not set this, so it stays zero until something assigns it.
        /// </summary>
        public int NodeCount { get; set; }

        public NodeLibraryInfo(Assembly assembly, NodeLibraryOrigin origin) {
            Assembly = assembly;
            Origin = origin;
        }

        public string Name {
            get {
                return Assembly.GetName().Name;
            }
        }

        public override string ToString() {
            return Name;
        }
    }
}
