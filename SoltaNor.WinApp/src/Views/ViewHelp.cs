/*
 * Help document view that hosts one HelpControl. The control is created lazily, either just before
 * the view is first shown or when another view reads HelpView, so node help can be loaded before
 * the view is visible.
 */
using System.Windows.Forms;
using SoltaNor.WinApp.Properties;

namespace SoltaNor.WinApp.Views
{
    internal class ViewHelp : AbstractAppView
    {
        public const string ID = "View.Help";

        private HelpControl helpView;

        public override string ViewId { get { return ID; } }


        public ViewHelp(GUICore core) : base(core, ID, ViewPosition.Document)
        {
            Text = Resources.Help_Title;
            Icon = Resources.ico_Help;
        }

        protected override void BeforeShow()
        {
            base.BeforeShow();
            InitHelpView();
        }

        private void InitHelpView()
        {
            // This guard makes creation idempotent, so BeforeShow and HelpView together add only
            // one control.
            if (helpView != null) return;
            helpView = new HelpControl(core) {Dock = DockStyle.Fill};
            Controls.Add(helpView);
        }

        /// <summary>
        /// Created on first use, so callers can reach it before the view has been shown.
        /// </summary>
        public HelpControl HelpView
        {
            get { InitHelpView(); return helpView; }
        }
    }
}
