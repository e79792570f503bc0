/*
 * Starts the application: it turns on visual styles, builds an ApplicationContext from the
 * command-line arguments and runs it. Any exception that escapes is shown in an error box. The
 * default message bus is disposed whether or not an exception occurred, and the process then exits
 * with 1 after a failure or 0 otherwise.
 */
using System;
using System.Windows.Forms;
using SoltaNor.Ext.Shell;
using SoltaNor.Ext.Visual;
using SoltaNor.Core;
using SoltaNor.WinApp.PropertyWrapper;

namespace SoltaNor.WinApp
{
    static class Program
    {
        public static ApplicationContext AppContext { get; private set; }
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            bool exceptionOccurred = false;
            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                //DN settings

                AppContext = new ApplicationContext(new StartupSettings(args));
                AppContext.RunApplication();
            }
            catch (Exception exc)
            {
                MessageBox.Show(Properties.Resources.Program_GlobalExc_Part1 + exc + Properties.Resources.Program_GlobalExc_Part2, Properties.Resources.Program_GloablExc_Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                exceptionOccurred = true;
            }
            finally
            {
                // Runs on both the success and the failure path, before the exit code is chosen.
                MessageBus.DefaultInstance.Dispose();
            }
            if (exceptionOccurred)
            {
                // Environment.Exit does not return, so the return below is reached only without an
                // exception and then yields 0.
                Environment.Exit(1);
            }
            return exceptionOccurred ? 1 : 0;
        }
    }

}
