using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SoltaNor.WinApp;

namespace SoltaNor.HostedExample
{
    /// <summary>
    /// A program of its own that shows the SoltaNor editor inside its form: the control boots the
    /// application once the form is shown, and closing the form ends it.
    /// Usage: SoltaNor.HostedExample.exe [workspace folder]
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();

            var form = new Form { Text = "SoltaNor hosted example", ClientSize = new Size(1000, 700) };
            var control = new DNApplicationControl
            {
                Dock = DockStyle.Fill,
                // Opens the WCF service and the Remoting objects of SoltaNor.HostedExample.exe.config.
                LoadServer = true,
                WorkspacePath = args.Length > 0
                    ? args[0]
                    : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "SoltaNors")
            };
            form.Controls.Add(control);
            control.ExitRequest += (s, e) => form.Close();
            form.Shown += (s, e) => control.Start();

            Application.Run(form);
        }
    }
}
