/*
 * Holds an IRuntime passed at construction and adds no grid properties of its own.
 */
using SoltaNor.Core;

namespace SoltaNor.WinApp.PropertyWrapper
{
    class RuntimeWrapper : AbstractWrapper
    {
        private readonly IRuntime runtime;
        public RuntimeWrapper(IRuntime runtime)
        {
            this.runtime = runtime;
        }
    }
}
