/*
 * Auto-hidden bottom view that shows runtime messages by binding a LogList to the runtime's
 * message bus.
 */
using System.Windows.Forms;
using SoltaNor.Core;
using SoltaNor.WinApp.Properties;

namespace SoltaNor.WinApp.Views
{
    internal class ViewLog: AbstractAppView
    {
        public const string ID = "View.Log";
        public override string ViewId { get { return ID; } }

        private readonly LogList logList;

        public ViewLog(GUICore core) : base(core, ID, ViewPosition.BottomAutoHide)
        {
            Width = 200;
            Height = 300;
            Text = Resources.Log_Title;
            Icon = Resources.ico_Eventlog;

            logList = new LogList {MessageBus = core.Runtime.MsgBus, Dock = DockStyle.Fill};
            Controls.Add(logList);

            // Traces at verbose level once the list has been created and added.
            CoreTrace.Verbose(730, Resources.ViewLog_EventLogInitialized);
        }
    }
}
