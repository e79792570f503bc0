/*
 * Extension methods that run a delegate on a control's UI thread when the caller is on another
 * thread, and run it directly otherwise, including when the control is null.
 */
using SoltaNor.Core;
using System;
using System.Windows.Forms;

namespace SoltaNor.Ext.Visual {
    public static class ThreadHelper {
        public static void SaveInvoke(this Control c, SimpleMethod d) {
            if (c != null && c.InvokeRequired) {
                // BeginInvoke queues the call and returns at once, so d may run after the caller
                // has moved on.
                c.BeginInvoke(d);
            } else {
                d();
            }
        }

        public static void SaveInvoke<T>(this Control c, GenericDelegate<T> d, T v) {
            if (c != null && !c.IsDisposed && c.InvokeRequired) {
                try {
                    c.BeginInvoke(d, new object[] { v });
                } catch (InvalidOperationException) {
                    // the control seems to be gone, so invoke the method directly
                    d(v);
                }
            } else {
                d(v);
            }
        }

        public static void SaveInvoke<T>(this Control c, MultiGenericDelegate<T> d, params T[] values) {
            if (c != null && c.InvokeRequired) {
                // Unlike the other overloads, Invoke blocks until the UI thread has run the
                // delegate.
                c.Invoke(d, new object[] { values });
            } else {
                d(values);
            }
        }
    }
}
