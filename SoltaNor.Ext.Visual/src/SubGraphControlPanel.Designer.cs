using System;
using System.Windows.Forms;

namespace SoltaNor.Ext.Visual
{
	partial class SubGraphControlPanel
	{
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if(disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SubGraphControlPanel));
			System.Windows.Forms.Label lblFile = new System.Windows.Forms.Label();
			this.groupGraphInfo = new System.Windows.Forms.GroupBox();
			this.lblId = new System.Windows.Forms.Label();
			System.Windows.Forms.Label lblIdCaption = new System.Windows.Forms.Label();
			this.lblName = new System.Windows.Forms.Label();
			this.txtDescr = new System.Windows.Forms.TextBox();
			System.Windows.Forms.Label lblDescrCaption = new System.Windows.Forms.Label();
			System.Windows.Forms.Label lblNameCaption = new System.Windows.Forms.Label();
			this.txtFile = new System.Windows.Forms.TextBox();
			this.btnBrowseSystem = new System.Windows.Forms.Button();
			this.btnUnload = new System.Windows.Forms.Button();
			this.btnLoad = new System.Windows.Forms.Button();
			this.ofd = new System.Windows.Forms.OpenFileDialog();
			this.btnOpen = new System.Windows.Forms.Button();
			this.btnBrowseWorkspace = new System.Windows.Forms.Button();
			this.btnReload = new System.Windows.Forms.Button();
			this.groupGraphInfo.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblFile
			// 
			resources.ApplyResources(lblFile, "lblFile");
			lblFile.Name = "lblFile";
			// 
			// groupGraphInfo
			// 
			resources.ApplyResources(this.groupGraphInfo, "groupGraphInfo");
			this.groupGraphInfo.Controls.Add(this.lblId);
			this.groupGraphInfo.Controls.Add(lblIdCaption);
			this.groupGraphInfo.Controls.Add(this.lblName);
			this.groupGraphInfo.Controls.Add(this.txtDescr);
			this.groupGraphInfo.Controls.Add(lblDescrCaption);
			this.groupGraphInfo.Controls.Add(lblNameCaption);
			this.groupGraphInfo.Name = "groupGraphInfo";
			this.groupGraphInfo.TabStop = false;
			// 
			// lblId
			// 
			resources.ApplyResources(this.lblId, "lblId");
			this.lblId.Name = "lblId";
			// 
			// lblIdCaption
			// 
			resources.ApplyResources(lblIdCaption, "lblIdCaption");
			lblIdCaption.Name = "lblIdCaption";
			// 
			// lblName
			// 
			resources.ApplyResources(this.lblName, "lblName");
			this.lblName.Name = "lblName";
			// 
			// txtDescr
			// 
			resources.ApplyResources(this.txtDescr, "txtDescr");
			this.txtDescr.BackColor = System.Drawing.SystemColors.Control;
			this.txtDescr.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtDescr.Name = "txtDescr";
			this.txtDescr.ReadOnly = true;
			// 
			// lblDescrCaption
			// 
			resources.ApplyResources(lblDescrCaption, "lblDescrCaption");
			lblDescrCaption.Name = "lblDescrCaption";
			// 
			// lblNameCaption
			// 
			resources.ApplyResources(lblNameCaption, "lblNameCaption");
			lblNameCaption.Name = "lblNameCaption";
			// 
			// txtFile
			// 
			resources.ApplyResources(this.txtFile, "txtFile");
			this.txtFile.Name = "txtFile";
			// 
			// btnBrowseSystem
			// 
			resources.ApplyResources(this.btnBrowseSystem, "btnBrowseSystem");
			this.btnBrowseSystem.Image = global::SoltaNor.Ext.Visual.Properties.Resources.openSystem;
			this.btnBrowseSystem.Name = "btnBrowseSystem";
			this.btnBrowseSystem.UseVisualStyleBackColor = true;
			this.btnBrowseSystem.Click += new System.EventHandler(this.btnBrowseSystem_Click);
			// 
			// btnUnload
			// 
			resources.ApplyResources(this.btnUnload, "btnUnload");
			this.btnUnload.Name = "btnUnload";
			this.btnUnload.UseVisualStyleBackColor = true;
			this.btnUnload.Click += new System.EventHandler(this.btnUnload_Click);
			// 
			// btnLoad
			// 
			resources.ApplyResources(this.btnLoad, "btnLoad");
			this.btnLoad.Name = "btnLoad";
			this.btnLoad.UseVisualStyleBackColor = true;
			this.btnLoad.Click += new System.EventHandler(this.btnLoad_Click);
			// 
			// ofd
			// 
			resources.ApplyResources(this.ofd, "ofd");
			// 
			// btnOpen
			// 
			resources.ApplyResources(this.btnOpen, "btnOpen");
			this.btnOpen.Name = "btnOpen";
			this.btnOpen.UseVisualStyleBackColor = true;
			this.btnOpen.Click += new System.EventHandler(this.btnOpen_Click);
			// 
			// btnBrowseWorkspace
			// 
			resources.ApplyResources(this.btnBrowseWorkspace, "btnBrowseWorkspace");
			this.btnBrowseWorkspace.Image = global::SoltaNor.Ext.Visual.Properties.Resources.openUser;
			this.btnBrowseWorkspace.Name = "btnBrowseWorkspace";
			this.btnBrowseWorkspace.UseVisualStyleBackColor = true;
			this.btnBrowseWorkspace.Click += new System.EventHandler(this.btnBrowseWorkspace_Click);
			// 
			// btnReload
			// 
			resources.ApplyResources(this.btnReload, "btnReload");
			this.btnReload.Name = "btnReload";
			this.btnReload.UseVisualStyleBackColor = true;
			this.btnReload.Click += new System.EventHandler(this.btnReload_Click);
			// 
			// SubGraphControlPanel
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.btnBrowseWorkspace);
			this.Controls.Add(this.btnOpen);
			this.Controls.Add(this.groupGraphInfo);
			this.Controls.Add(this.btnReload);
			this.Controls.Add(this.btnLoad);
			this.Controls.Add(this.btnUnload);
			this.Controls.Add(this.btnBrowseSystem);
			this.Controls.Add(this.txtFile);
			this.Controls.Add(lblFile);
			this.MinimumSize = new System.Drawing.Size(174, 231);
			this.Name = "SubGraphControlPanel";
			this.groupGraphInfo.ResumeLayout(false);
			this.groupGraphInfo.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private Label lblName;
		private TextBox txtDescr;
		private Button btnOpen;
		private Label lblId;
		private GroupBox groupGraphInfo;
		private Button btnBrowseWorkspace;
		private Button btnReload;
	}
}
