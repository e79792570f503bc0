namespace SoltaNor.WinApp.Views
{
    partial class CPUUsagePanel
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Timer timer;
        private System.Windows.Forms.Label lblCPU;
        private System.Windows.Forms.Label lblRAM;
        private TimeDiagram tdCPU;
        private TimeDiagram tdRAM;
        private System.Windows.Forms.PictureBox picCPU;
        private System.Windows.Forms.PictureBox picRAM;
        private System.Windows.Forms.Label lblCPU_Value;
        private System.Windows.Forms.Label lblRAM_Value;
        private System.Windows.Forms.Label lblHD;
        private TimeDiagram tdHD;
        private System.Windows.Forms.PictureBox picHD;
        private System.Windows.Forms.Label lblHD_Value;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CPUUsagePanel));
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.lblCPU = new System.Windows.Forms.Label();
            this.lblRAM = new System.Windows.Forms.Label();
            this.picCPU = new System.Windows.Forms.PictureBox();
            this.picRAM = new System.Windows.Forms.PictureBox();
            this.lblCPU_Value = new System.Windows.Forms.Label();
            this.lblRAM_Value = new System.Windows.Forms.Label();
            this.lblHD = new System.Windows.Forms.Label();
            this.picHD = new System.Windows.Forms.PictureBox();
            this.lblHD_Value = new System.Windows.Forms.Label();
            this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.tdCPU = new TimeDiagram();
            this.tdHD = new TimeDiagram();
            this.tdRAM = new TimeDiagram();
            ((System.ComponentModel.ISupportInitialize)(this.picCPU)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picRAM)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picHD)).BeginInit();
            this.tableLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // timer
            // 
            this.timer.Interval = 200;
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // lblCPU
            // 
            this.lblCPU.AutoEllipsis = true;
            resources.ApplyResources(this.lblCPU, "lblCPU");
            this.lblCPU.Name = "lblCPU";
            // 
            // lblRAM
            // 
            this.lblRAM.AutoEllipsis = true;
            resources.ApplyResources(this.lblRAM, "lblRAM");
            this.lblRAM.Name = "lblRAM";
            // 
            // picCPU
            // 
            resources.ApplyResources(this.picCPU, "picCPU");
            this.picCPU.Name = "picCPU";
            this.picCPU.TabStop = false;
            // 
            // picRAM
            // 
            resources.ApplyResources(this.picRAM, "picRAM");
            this.picRAM.Name = "picRAM";
            this.picRAM.TabStop = false;
            this.picRAM.Click += new System.EventHandler(this.picRAM_Click);
            // 
            // lblCPU_Value
            // 
            resources.ApplyResources(this.lblCPU_Value, "lblCPU_Value");
            this.lblCPU_Value.Name = "lblCPU_Value";
            // 
            // lblRAM_Value
            // 
            resources.ApplyResources(this.lblRAM_Value, "lblRAM_Value");
            this.lblRAM_Value.Name = "lblRAM_Value";
            // 
            // lblHD
            // 
            this.lblHD.AutoEllipsis = true;
            resources.ApplyResources(this.lblHD, "lblHD");
            this.lblHD.Name = "lblHD";
            // 
            // picHD
            // 
            resources.ApplyResources(this.picHD, "picHD");
            this.picHD.Name = "picHD";
            this.picHD.TabStop = false;
            // 
            // lblHD_Value
            // 
            resources.ApplyResources(this.lblHD_Value, "lblHD_Value");
            this.lblHD_Value.Name = "lblHD_Value";
            // 
            // tableLayoutPanel
            // 
            resources.ApplyResources(this.tableLayoutPanel, "tableLayoutPanel");
            this.tableLayoutPanel.Controls.Add(this.tdCPU, 1, 1);
            this.tableLayoutPanel.Controls.Add(this.picHD, 0, 5);
            this.tableLayoutPanel.Controls.Add(this.lblHD_Value, 2, 4);
            this.tableLayoutPanel.Controls.Add(this.lblHD, 1, 4);
            this.tableLayoutPanel.Controls.Add(this.picCPU, 0, 1);
            this.tableLayoutPanel.Controls.Add(this.lblRAM_Value, 2, 2);
            this.tableLayoutPanel.Controls.Add(this.tdHD, 1, 5);
            this.tableLayoutPanel.Controls.Add(this.picRAM, 0, 3);
            this.tableLayoutPanel.Controls.Add(this.lblCPU, 1, 0);
            this.tableLayoutPanel.Controls.Add(this.lblCPU_Value, 2, 0);
            this.tableLayoutPanel.Controls.Add(this.tdRAM, 1, 3);
            this.tableLayoutPanel.Controls.Add(this.lblRAM, 1, 2);
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            // 
            // tdCPU
            // 
            this.tdCPU.BackColor = System.Drawing.Color.White;
            this.tdCPU.BeamWidth = 8;
            this.tableLayoutPanel.SetColumnSpan(this.tdCPU, 2);
            resources.ApplyResources(this.tdCPU, "tdCPU");
            this.tdCPU.ForeColor = System.Drawing.Color.FromArgb(255, 220, 0);
            this.tdCPU.ForeColor2 = System.Drawing.Color.FromArgb(192, 0, 0);
            this.tdCPU.GridColor = System.Drawing.Color.Silver;
            this.tdCPU.GroupSize = 5;
            this.tdCPU.Max = 100F;
            this.tdCPU.Min = 0F;
            this.tdCPU.Name = "tdCPU";
            // 
            // tdHD
            // 
            this.tdHD.BackColor = System.Drawing.Color.White;
            this.tdHD.BeamWidth = 8;
            this.tableLayoutPanel.SetColumnSpan(this.tdHD, 2);
            resources.ApplyResources(this.tdHD, "tdHD");
            this.tdHD.ForeColor = System.Drawing.Color.FromArgb(0, 230, 64);
            this.tdHD.ForeColor2 = System.Drawing.Color.FromArgb(255, 128, 0);
            this.tdHD.GridColor = System.Drawing.Color.Silver;
            this.tdHD.GroupSize = 5;
            this.tdHD.Max = 250F;
            this.tdHD.Min = 0F;
            this.tdHD.Name = "tdHD";
            // 
            // tdRAM
            // 
            this.tdRAM.BackColor = System.Drawing.Color.White;
            this.tdRAM.BeamWidth = 8;
            this.tableLayoutPanel.SetColumnSpan(this.tdRAM, 2);
            resources.ApplyResources(this.tdRAM, "tdRAM");
            this.tdRAM.ForeColor = System.Drawing.Color.FromArgb(0, 128, 255);
            this.tdRAM.ForeColor2 = System.Drawing.Color.DeepPink;
            this.tdRAM.GridColor = System.Drawing.Color.Silver;
            this.tdRAM.GroupSize = 5;
            this.tdRAM.Max = 100F;
            this.tdRAM.Min = 0F;
            this.tdRAM.Name = "tdRAM";
            // 
            // CPUUsagePanel
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel);
            this.Name = "CPUUsagePanel";
            ((System.ComponentModel.ISupportInitialize)(this.picCPU)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picRAM)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picHD)).EndInit();
            this.tableLayoutPanel.ResumeLayout(false);
            this.tableLayoutPanel.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
