/*
 * Extension method that queues a delegate on a control's UI thread only when the caller is on
 * another thread.
 */
using System;
using System.Windows.Forms;

namespace SoltaNor.WinApp
{
    static class GuiThreadHelper
    {

        /// <summary>
        /// False means no marshalling was needed, and the caller must run the action itself.
        /// </summary>
        public static bool InvokeAsync(this Control c, Delegate action, params Object[] args)
        {
            if (c.InvokeRequired)
            {
                c.BeginInvoke(action, args);
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
