namespace SoltaNor.WinApp.Views {
    partial class ModuleLibrary {

        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing) {
            if (disposing && (this.components != null)) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ModuleLibrary));
            this.treeView = new System.Windows.Forms.TreeView();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.lblDescription = new System.Windows.Forms.Label();
            this.splitter = new System.Windows.Forms.Splitter();
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            System.Windows.Forms.ToolStripButton tsbCollappsed = new System.Windows.Forms.ToolStripButton();
            System.Windows.Forms.ToolStripButton tsbExpanded = new System.Windows.Forms.ToolStripButton();
            this.toolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // tsbCollappsed
            // 
            resources.ApplyResources(tsbCollappsed, "tsbCollappsed");
            tsbCollappsed.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            tsbCollappsed.Image = global::SoltaNor.WinApp.Properties.Resources.img_Collapsed;
            tsbCollappsed.Name = "tsbCollappsed";
            tsbCollappsed.Click += new System.EventHandler(this.tsbCollappsed_Click);
            //
            // tsbExpanded
            //
            resources.ApplyResources(tsbExpanded, "tsbExpanded");
            tsbExpanded.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            tsbExpanded.Image = global::SoltaNor.WinApp.Properties.Resources.img_Expanded;
            tsbExpanded.Name = "tsbExpanded";
            tsbExpanded.Click += new System.EventHandler(this.tsbExpanded_Click);
            // 
            // treeView
            // 
            resources.ApplyResources(this.treeView, "treeView");
            this.treeView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.treeView.ImageList = this.imageList;
            this.treeView.Name = "treeView";
            this.toolTip.SetToolTip(this.treeView, resources.GetString("treeView.ToolTip"));
            this.treeView.AfterCollapse += new System.Windows.Forms.TreeViewEventHandler(this.TreeViewAfterCollapseHandler);
            this.treeView.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.TreeViewAfterExpandHandler);
            this.treeView.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.TreeViewItemDragHandler);
            this.treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.TreeViewAfterSelectHandler);
            this.treeView.DoubleClick += new System.EventHandler(this.TreeViewDoubleClickHandler);
            // 
            // imageList
            // 
            this.imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            resources.ApplyResources(this.imageList, "imageList");
            this.imageList.TransparentColor = System.Drawing.Color.Magenta;
            // 
            // lblDescription
            // 
            resources.ApplyResources(this.lblDescription, "lblDescription");
            this.lblDescription.AutoEllipsis = true;
            this.lblDescription.Name = "lblDescription";
            this.toolTip.SetToolTip(this.lblDescription, resources.GetString("lblDescription.ToolTip"));
            // 
            // splitter
            // 
            resources.ApplyResources(this.splitter, "splitter");
            this.splitter.Name = "splitter";
            this.splitter.TabStop = false;
            this.toolTip.SetToolTip(this.splitter, resources.GetString("splitter.ToolTip"));
            // 
            // toolStrip
            // 
            resources.ApplyResources(this.toolStrip, "toolStrip");
            this.toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            tsbCollappsed,
            tsbExpanded});
            this.toolStrip.Name = "toolStrip";
            this.toolTip.SetToolTip(this.toolStrip, resources.GetString("toolStrip.ToolTip"));
            // 
            // ModuleLibrary
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.treeView);
            this.Controls.Add(this.toolStrip);
            this.Controls.Add(this.splitter);
            this.Controls.Add(this.lblDescription);
            this.Name = "ModuleLibrary";
            this.toolTip.SetToolTip(this, resources.GetString("$this.ToolTip"));
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }        

        #endregion

        private System.Windows.Forms.TreeView treeView;
        private System.Windows.Forms.ImageList imageList;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.Label lblDescription;
        private System.Windows.Forms.Splitter splitter;
        private System.Windows.Forms.ToolStrip toolStrip;
    }
}
