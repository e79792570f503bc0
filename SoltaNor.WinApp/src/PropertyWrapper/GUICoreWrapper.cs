using SoltaNor.Core;

namespace SoltaNor.WinApp.PropertyWrapper
{
    /// <summary>
    /// This is Core Wrapper
    /// </summary>
    class GUICoreWrapper
    {
        /// <summary>
        /// Stores the core; this wrapper exposes no properties of its own.
        /// </summary>
        private readonly GUICore core; 
        public GUICoreWrapper(GUICore core)
        {
            this.core = core; 
        }
    }
}
