/*
 * Event data naming one port, used for the editor's port enter and leave notifications.
 */
using System;
using SoltaNor.Core;

namespace SoltaNor.Ext.Visual
{
    public class EditorPortEventArgs : EventArgs
    {
        private readonly IPort port;

        public EditorPortEventArgs(IPort port)
        {
            this.port = port;
        }

        public IPort Port
        {
            get { return port; }
        }
    }
}
