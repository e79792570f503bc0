using System;

namespace SoltaNor.Ext.Visual
{
    /// <summary>
    /// Event data of EditorControl.ToolButtonClick: the registered tool whose button was clicked.
    /// </summary>
    public class ToolButtonEventArgs : EventArgs
    {
        private readonly IEditorTool tool;

        public ToolButtonEventArgs(IEditorTool tool)
        {
            this.tool = tool;
        }

        public IEditorTool Tool
        {
            get { return tool; }
        }
    }
}
