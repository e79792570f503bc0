/*
 * Shows a live view of total CPU time, this process's CPU share and memory, and disk activity in
 * three time diagrams with value labels. The constructor creates up to four performance counters
 * and leaves any that fail to construct null. Each timer tick reads the non-null counters and the
 * current process's memory figures, then pushes them into the diagrams. The timer runs only while
 * Active is true, and switching it off clears the diagrams. The labels refresh only on every
 * GroupSize-th tick.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using SoltaNor.WinApp.Properties;

namespace SoltaNor.WinApp.Views
{
    /// <summary>
    /// Panel to show current CPU-, Memory- and Disk-Usage
    /// </summary>
    internal partial class CPUUsagePanel : UserControl
    {
        private readonly PerformanceCounter perfCPUTotal;
        private readonly PerformanceCounter perfCPUProc;
        private readonly PerformanceCounter perfRAMSwap;
        private readonly PerformanceCounter perfHD;

        /// <summary>
        /// Counts ticks since the labels were last refreshed and wraps to 0 at tdCPU.GroupSize.
        /// </summary>
        private int cnt;

        /// <summary>
        /// Constructor
        /// </summary>
        public CPUUsagePanel()
        {
            InitializeComponent();

            // Enables a second plotted series on the CPU and RAM diagrams, because tdHD receives
            // only one value per tick.
            tdCPU.InitSecondValue();
            tdRAM.InitSecondValue();

            // Images
            picCPU.Image = Resources.ico_Device.ToBitmap();
            picRAM.Image = Resources.ico_RAM.ToBitmap();
            picHD.Image  = Resources.ico_Drive.ToBitmap();

            // Performance Counter
            string procName = Process.GetCurrentProcess().ProcessName;
            // Each counter has its own try, so a missing category or instance leaves only that
            // field null; timer_Tick skips null counters and plots 0 in their place.
            try {
                perfCPUTotal = new PerformanceCounter("Processor", "% Processor Time", "_Total");
            }
            catch (Exception) { // Ignore any problems with performance counters if they occur
            }
            try {
                perfCPUProc = new PerformanceCounter("Process", "% Processor Time", procName);
            }
            catch (Exception) {
            }
            try {
                perfRAMSwap = new PerformanceCounter("Process", "Page File Bytes", procName);
            }
            catch (Exception) {
            }
            try {
                perfHD = new PerformanceCounter("PhysicalDisk", "% Disk Time", "_Total");
            }
            catch (Exception) {
            }
        }

        /// <summary>
        /// Update Timer
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            float percCPUTot = 0F;
            float percCPU = 0F;
            float ramMax = 0F;
            float ramCurr = 0F;
            float ramSwap = 0F;
            float hd = 0F;

            var proc = Process.GetCurrentProcess();

            if (perfCPUTotal != null)
            {
                percCPUTot = perfCPUTotal.NextValue();
            }
            if (perfCPUProc != null)
            {
                // The per-process counter sums time over all cores, so on 4 cores a reading of 200
                // becomes 50, a percentage of the whole machine.
                percCPU = perfCPUProc.NextValue()/Environment.ProcessorCount;
            }
            if (perfHD != null)
            {
                hd = perfHD.NextValue();
            }
            if (perfRAMSwap != null)
            {
                ramSwap = (perfRAMSwap.NextValue()/1024F);
            }
            ramMax = (proc.PeakVirtualMemorySize64/1024);
            ramCurr = proc.WorkingSet64/1024;

            // CPU-, RAM- and HD-Diagrams
            tdCPU.UpdateValue(percCPUTot, percCPU);
            // The RAM diagram's scale follows the process's peak virtual size in KB and is
            // recomputed on every tick.
            tdRAM.Max = ramMax;
            tdRAM.UpdateValue(ramCurr, ramSwap);
            tdHD.UpdateValue(hd);

            // Number counter
            cnt++;
            // With the designer's 200 ms interval and a GroupSize of 5, the labels change once a
            // second while the diagrams move on every tick.
            if (cnt >= tdCPU.GroupSize)
            {
                cnt = 0;

                lblCPU_Value.Text = percCPUTot.ToString("0.0") + " / " + percCPU.ToString("0.0") + " %";
                lblRAM_Value.Text = ramCurr.ToString("#,###,###") + " KB / " + ramSwap;
                lblHD_Value.Text = hd.ToString("0.0");
            }
        }

        /// <summary>
        /// Turn update timer on or off
        /// </summary>
        public bool Active
        {
            get { return timer.Enabled; }
            set
            {
                timer.Enabled = value;
                // Turning the timer off clears all three diagrams, so a later restart begins with
                // empty plots.
                if (!value)
                {
                    tdCPU.Reset();
                    tdRAM.Reset();
                    tdHD.Reset();
                }
            }
        }

        /// <summary>
        /// Collect all Garbages by click on RAM-image
        /// </summary>
        private void picRAM_Click(object sender, EventArgs e)
        {
            // Forces a full blocking collection of all generations whenever the RAM picture is
            // clicked.
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
        }
    }
}
