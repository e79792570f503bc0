namespace SoltaNor.Ext.Objects
{
    partial class TypeSelector
    {
        /// <summary>
        /// Variable zur Speicherung des Designers.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Komponenten-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new global::System.ComponentModel.Container();
            this.trvTypeView = new global::System.Windows.Forms.TreeView();
            this.cmsTreeView = new global::System.Windows.Forms.ContextMenuStrip(this.components);
            this.itmFilter = new global::System.Windows.Forms.ToolStripMenuItem();
            this.cmsTreeView.SuspendLayout();
            this.SuspendLayout();
            // 
            // trvTypeView
            // 
            this.trvTypeView.ContextMenuStrip = this.cmsTreeView;
            this.trvTypeView.Dock = global::System.Windows.Forms.DockStyle.Fill;
            this.trvTypeView.FullRowSelect = true;
            this.trvTypeView.HideSelection = false;
            this.trvTypeView.ImageIndex = 0;
            this.trvTypeView.ImageList = global::SoltaNor.Ext.Objects.ImageLists.TypeTreeViewSymbolsList;
            this.trvTypeView.Location = new global::System.Drawing.Point(0, 0);
            this.trvTypeView.Name = "trvTypeView";
            this.trvTypeView.SelectedImageIndex = 0;
            this.trvTypeView.ShowNodeToolTips = true;
            this.trvTypeView.Size = new global::System.Drawing.Size(150, 150);
            this.trvTypeView.TabIndex = 0;
            this.trvTypeView.NodeMouseClick += new global::System.Windows.Forms.TreeNodeMouseClickEventHandler(this.trvTypeView_NodeMouseClick);
            this.trvTypeView.NodeMouseDoubleClick += new global::System.Windows.Forms.TreeNodeMouseClickEventHandler(this.trvTypeView_NodeMouseDoubleClick);
            this.trvTypeView.KeyUp += new global::System.Windows.Forms.KeyEventHandler(this.trvTypeView_KeyUp);
            this.trvTypeView.AfterSelect += new global::System.Windows.Forms.TreeViewEventHandler(this.trvTypeView_AfterSelect);
            // 
            // cmsTreeView
            // 
            this.cmsTreeView.Items.AddRange(new global::System.Windows.Forms.ToolStripItem[] {
            this.itmFilter});
            this.cmsTreeView.Name = "cmsTreeView";
            this.cmsTreeView.Size = new global::System.Drawing.Size(154, 48);
            // 
            // itmFilter
            // 
            this.itmFilter.CheckOnClick = true;
            this.itmFilter.Name = "itmFilter";
            this.itmFilter.Size = new global::System.Drawing.Size(153, 22);
            this.itmFilter.CheckStateChanged += new global::System.EventHandler(this.itmFilter_CheckStateChanged);
            // 
            // TypeSelector
            // 
            this.AutoScaleDimensions = new global::System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.trvTypeView);
            this.Name = "TypeSelector";
            this.Size = new global::System.Drawing.Size(150, 150);
            this.cmsTreeView.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private global::System.Windows.Forms.TreeView trvTypeView;
        private global::System.Windows.Forms.ContextMenuStrip cmsTreeView;
        private global::System.Windows.Forms.ToolStripMenuItem itmFilter;
    }
}
