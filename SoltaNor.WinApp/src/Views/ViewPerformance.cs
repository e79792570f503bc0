/*
 * Hosts a CPU usage panel that fills a left-docked view. The panel's Active flag is set just
 * before the view is shown and cleared after it is hidden, so it is active only while the view is
 * visible.
 */
using WeifenLuo.WinFormsUI.Docking;

namespace SoltaNor.WinApp.Views
{
    /// <summary>
    /// The view to display the Performance
    /// </summary>
    internal class ViewPerformance : AbstractAppView
    {
        public const string ID = "View.Performance";

        public override string ViewId
        {
            get { return ID; }
        }

        /// <summary>
        /// Created once in the constructor and kept for the view's whole lifetime; only its Active
        /// flag changes afterwards.
        /// </summary>
        private readonly CPUUsagePanel usagePanel;

        /// <summary>
        /// Creates a new instance of the view
        /// </summary>
        /// <param name="core"></param>
        public ViewPerformance(GUICore core)
            : base(core, ViewPerformance.ID, ViewPosition.Left)
        {
            Width = 200; Height = 300;
            Text = Properties.Resources.Performance_Title;
            Icon = Properties.Resources.ico_Performance;

            usagePanel = new CPUUsagePanel();
            usagePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            Controls.Add(usagePanel);
        }

        protected override void BeforeShow()
        {
            base.BeforeShow();
            // Set after the base class has done its own pre-show work.
            usagePanel.Active = true;
        }

        protected override void AfterHide()
        {
            base.AfterHide();
            // Cleared only after the base class has finished hiding the view.
            usagePanel.Active = false;
        }
    }
}
