/*
 * Four WinForms panels each show read-only details about one item: a node type, a node, an input
 * port or an output port. Each constructor builds its child labels in InitializeComponent, taking
 * text, positions and sizes from the panel's localized resources. After that, the caller passes an
 * item to the panel's Show method, which copies the item's values into the labels. The panels keep
 * no state of their own apart from what those labels show.
 */
using SoltaNor.Core;
using SoltaNor.WinApp.Properties;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace SoltaNor.WinApp.Views
{
	class NodeTypeInfoPanel : UserControl
	{
		private IContainer components;
		private Label lblTypName;
		private Label lblTypDescription;
		private Label lblHeadLine;
		private Label lblTypGroup;

		public NodeTypeInfoPanel()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Uses the node info attribute from FromNode when there is one; if it returns null, the
		/// panel falls back to the type's full name, the group "Standard" and an empty description.
		/// </summary>
		public void ShowNodeType(Type nt)
		{
			NodeInfoAttribute attrib = NodeInfoAttribute.FromNode(nt);
			if (attrib != null)
			{
				lblTypName.Text = attrib.Caption;
				lblTypGroup.Text = attrib.Group;
				lblTypDescription.Text = attrib.Description;
			}
			else
			{
				lblTypName.Text = nt.FullName;
				lblTypGroup.Text = "Standard";
				lblTypDescription.Text = "";
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Layout is suspended before the resources are applied and resumed once at the end, so all
		/// positions and sizes take effect in a single pass; the key strings must match entries in
		/// this panel's resource file.
		/// </summary>
		private void InitializeComponent()
		{
			Label lblHead;
			ComponentResourceManager resources = new ComponentResourceManager(typeof(NodeTypeInfoPanel));
			Label label4;
			GroupBox grpTypDescription;
			Label label1;
			lblTypDescription = new Label();
			lblTypName = new Label();
			lblHeadLine = new Label();
			lblTypGroup = new Label();
			lblHead = new Label();
			label4 = new Label();
			grpTypDescription = new GroupBox();
			label1 = new Label();
			grpTypDescription.SuspendLayout();
			this.SuspendLayout();

			resources.ApplyResources(lblHead, "lblHead");
			lblHead.Image = Resources.img_Node;
			lblHead.Name = "lblHead";

			resources.ApplyResources(label4, "label4");
			label4.Name = "label4";

			resources.ApplyResources(grpTypDescription, "grpTypDescription");
			grpTypDescription.Controls.Add(lblTypDescription);
			grpTypDescription.Name = "grpTypDescription";
			grpTypDescription.TabStop = false;

			resources.ApplyResources(lblTypDescription, "lblTypDescription");
			lblTypDescription.AutoEllipsis = true;
			lblTypDescription.ForeColor = SystemColors.ControlDarkDark;
			lblTypDescription.Name = "lblTypDescription";

			resources.ApplyResources(label1, "label1");
			label1.Name = "label1";

			resources.ApplyResources(lblTypName, "lblTypName");
			lblTypName.AutoEllipsis = true;
			lblTypName.Name = "lblTypName";

			resources.ApplyResources(lblHeadLine, "lblHeadLine");
			lblHeadLine.BackColor = SystemColors.GradientActiveCaption;
			lblHeadLine.Name = "lblHeadLine";

			resources.ApplyResources(lblTypGroup, "lblTypGroup");
			lblTypGroup.AutoEllipsis = true;
			lblTypGroup.Name = "lblTypGroup";

			resources.ApplyResources(this, "$this");
			this.BackColor = SystemColors.Window;
			this.Controls.Add(lblTypGroup);
			this.Controls.Add(label1);
			this.Controls.Add(lblHeadLine);
			this.Controls.Add(grpTypDescription);
			this.Controls.Add(lblTypName);
			this.Controls.Add(label4);
			this.Controls.Add(lblHead);
			this.MinimumSize = new Size(110, 204);
			this.Name = "NodeTypeInfoPanel";
			grpTypDescription.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}

	class NodeInfoPanel : UserControl
	{
		private IContainer components;
		private Label lblNodeName;
		private Label lblNodeID;
		private Label lblTypName;
		private Label lblNodeDescription;
		private Label lblTypDescription;
		private Label lblHeadLine;

		public NodeInfoPanel()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Copies five node properties directly; the Id is turned into text with ToString.
		/// </summary>
		public void ShowNode(INode n)
		{
			lblNodeID.Text = n.Id.ToString();
			lblNodeName.Text = n.Name;
			lblNodeDescription.Text = n.Description;
			lblTypName.Text = n.TypeCaption;
			lblTypDescription.Text = n.TypeDescription;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			Label lblHead;
			ComponentResourceManager resources = new ComponentResourceManager(typeof(NodeInfoPanel));
			Label label1;
			Label label2;
			Label label4;
			GroupBox grpNodeDescription;
			GroupBox grpTypDescription;
			lblNodeDescription = new Label();
			lblTypDescription = new Label();
			lblNodeName = new Label();
			lblNodeID = new Label();
			lblTypName = new Label();
			lblHeadLine = new Label();
			lblHead = new Label();
			label1 = new Label();
			label2 = new Label();
			label4 = new Label();
			grpNodeDescription = new GroupBox();
			grpTypDescription = new GroupBox();
			grpNodeDescription.SuspendLayout();
			grpTypDescription.SuspendLayout();
			this.SuspendLayout();

			resources.ApplyResources(lblHead, "lblHead");
			lblHead.Image = Resources.img_Node;
			lblHead.Name = "lblHead";

			resources.ApplyResources(label1, "label1");
			label1.Name = "label1";

			resources.ApplyResources(label2, "label2");
			label2.Name = "label2";

			resources.ApplyResources(label4, "label4");
			label4.Name = "label4";

			resources.ApplyResources(grpNodeDescription, "grpNodeDescription");
			grpNodeDescription.Controls.Add(lblNodeDescription);
			grpNodeDescription.Name = "grpNodeDescription";
			grpNodeDescription.TabStop = false;

			resources.ApplyResources(lblNodeDescription, "lblNodeDescription");
			lblNodeDescription.AutoEllipsis = true;
			lblNodeDescription.ForeColor = SystemColors.ControlDarkDark;
			lblNodeDescription.Name = "lblNodeDescription";

			resources.ApplyResources(grpTypDescription, "grpTypDescription");
			grpTypDescription.Controls.Add(lblTypDescription);
			grpTypDescription.Name = "grpTypDescription";
			grpTypDescription.TabStop = false;

			resources.ApplyResources(lblTypDescription, "lblTypDescription");
			lblTypDescription.AutoEllipsis = true;
			lblTypDescription.ForeColor = SystemColors.ControlDarkDark;
			lblTypDescription.Name = "lblTypDescription";

			resources.ApplyResources(lblNodeName, "lblNodeName");
			lblNodeName.AutoEllipsis = true;
			lblNodeName.Name = "lblNodeName";

			resources.ApplyResources(lblNodeID, "lblNodeID");
			lblNodeID.AutoEllipsis = true;
			lblNodeID.Name = "lblNodeID";

			resources.ApplyResources(lblTypName, "lblTypName");
			lblTypName.AutoEllipsis = true;
			lblTypName.Name = "lblTypName";

			resources.ApplyResources(lblHeadLine, "lblHeadLine");
			lblHeadLine.BackColor = SystemColors.GradientActiveCaption;
			lblHeadLine.Name = "lblHeadLine";

			resources.ApplyResources(this, "$this");
			this.BackColor = SystemColors.Window;
			this.Controls.Add(lblHeadLine);
			this.Controls.Add(grpTypDescription);
			this.Controls.Add(grpNodeDescription);
			this.Controls.Add(lblTypName);
			this.Controls.Add(lblNodeID);
			this.Controls.Add(lblNodeName);
			this.Controls.Add(label4);
			this.Controls.Add(label2);
			this.Controls.Add(label1);
			this.Controls.Add(lblHead);
			this.MinimumSize = new Size(110, 204);
			this.Name = "NodeInfoPanel";
			grpNodeDescription.ResumeLayout(false);
			grpTypDescription.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}

	class InPortInfoPanel : UserControl
	{
		private IContainer components;
		private Label lblPortName;
		private Label lblStatus;
		private Label lblCompatibility;
		private Label lblHeadLine;
		private Label lblDataType;
		private Label lblStream;

		public InPortInfoPanel()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The token's state is mapped to localized text; a state other than the three listed
		/// leaves the previous status text in place.
		/// </summary>
		public void ShowInPort(InPort p)
		{
			lblPortName.Text = p.Name;

			Token t = p.CurrentToken;
			switch (t.State)
			{
				case TokenState.NotSet:
					lblStatus.Text = Resources.Value_NotSet;
					break;
				case TokenState.Valid:
					lblStatus.Text = Resources.Value_Valid;
					break;
				case TokenState.Invalid:
					lblStatus.Text = Resources.Value_Invalid;
					break;
			}

			// The stream label shows the token index and the stream name, so index 3 on a stream
			// named "A" gives "3: A".
			if (t.Stream != null)
				lblStream.Text = string.Format("{0}: {1}", t.Index, t.Stream.Name);
			else
				lblStream.Text = string.Format("{0}: {1}", t.Index, Resources.OutPortInfoPanel_NoStream);

			// When the port has no supported data type, a placeholder text is shown instead.
			lblDataType.Text = (p.SupportedDataType != null) ? DataTypeTools.BuildTypeName(p.SupportedDataType): Resources.InPortInfoPanel_NotCommitted;
			
			// Each supported type is written on its own line, including a trailing newline; an
			// empty array shows the type-free text instead.
			StringBuilder tb = new StringBuilder();
			if (p.SupportedTypes.Length > 0)
			{
				foreach (Type t2 in p.SupportedTypes)
				{
					tb.Append(DataTypeTools.BuildTypeName(t2));
					tb.Append(Environment.NewLine);
				}
			}
			else
			{
				tb.Append(Resources.InPortInfoPanel_TypeFree);
			}

			lblCompatibility.Text = tb.ToString();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			Label lblHead;
			ComponentResourceManager resources = new ComponentResourceManager(typeof(InPortInfoPanel));
			Label label1;
			Label label2;
			Label label4;
			GroupBox grpCompatibility;
			Label label5;
			Label label3;
			lblCompatibility = new Label();
			lblPortName = new Label();
			lblStatus = new Label();
			lblHeadLine = new Label();
			lblDataType = new Label();
			lblStream = new Label();
			lblHead = new Label();
			label1 = new Label();
			label2 = new Label();
			label4 = new Label();
			grpCompatibility = new GroupBox();
			label5 = new Label();
			label3 = new Label();
			grpCompatibility.SuspendLayout();
			this.SuspendLayout();

			resources.ApplyResources(lblHead, "lblHead");
			lblHead.Image = Resources.img_InPort;
			lblHead.Name = "lblHead";

			resources.ApplyResources(label1, "label1");
			label1.Name = "label1";

			resources.ApplyResources(label2, "label2");
			label2.Name = "label2";

			resources.ApplyResources(label4, "label4");
			label4.Name = "label4";

			resources.ApplyResources(grpCompatibility, "grpCompatibility");
			grpCompatibility.Controls.Add(lblCompatibility);
			grpCompatibility.Name = "grpCompatibility";
			grpCompatibility.TabStop = false;

			resources.ApplyResources(lblCompatibility, "lblCompatibility");
			lblCompatibility.AutoEllipsis = true;
			lblCompatibility.ForeColor = SystemColors.ControlDarkDark;
			lblCompatibility.Name = "lblCompatibility";

			resources.ApplyResources(label5, "label5");
			label5.Name = "label5";

			resources.ApplyResources(label3, "label3");
			label3.Name = "label3";

			resources.ApplyResources(lblPortName, "lblPortName");
			lblPortName.AutoEllipsis = true;
			lblPortName.BackColor = SystemColors.Window;
			lblPortName.Name = "lblPortName";

			resources.ApplyResources(lblStatus, "lblStatus");
			lblStatus.AutoEllipsis = true;
			lblStatus.BackColor = SystemColors.Window;
			lblStatus.Name = "lblStatus";

			resources.ApplyResources(lblHeadLine, "lblHeadLine");
			lblHeadLine.BackColor = SystemColors.GradientActiveCaption;
			lblHeadLine.Name = "lblHeadLine";

			resources.ApplyResources(lblDataType, "lblDataType");
			lblDataType.AutoEllipsis = true;
			lblDataType.BackColor = SystemColors.Window;
			lblDataType.Name = "lblDataType";

			resources.ApplyResources(lblStream, "lblStream");
			lblStream.AutoEllipsis = true;
			lblStream.Name = "lblStream";

			resources.ApplyResources(this, "$this");
			this.BackColor = SystemColors.Window;
			this.Controls.Add(lblStream);
			this.Controls.Add(label3);
			this.Controls.Add(lblDataType);
			this.Controls.Add(label5);
			this.Controls.Add(lblHeadLine);
			this.Controls.Add(grpCompatibility);
			this.Controls.Add(lblStatus);
			this.Controls.Add(lblPortName);
			this.Controls.Add(label4);
			this.Controls.Add(label2);
			this.Controls.Add(label1);
			this.Controls.Add(lblHead);
			this.MinimumSize = new Size(110, 204);
			this.Name = "InPortInfoPanel";
			grpCompatibility.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}

	class OutPortInfoPanel : UserControl
	{
		private IContainer components;
		private Label lblPortName;
		private Label lblPortID;
		private Label lblStatus;
		private Label lblCompatibility;
		private Label lblHeadLine;
		private Label lblDataType;
		private Label lblStream;

		public OutPortInfoPanel()
		{
			InitializeComponent();
		}

		public void ShowOutPort(OutPort p)
		{
			lblPortName.Text = p.Name;

			// Reads the port's ReadCopy token and builds the status and stream lines the same way
			// as the input panel.
			Token t = p.ReadCopy;
			switch (t.State)
			{
				case TokenState.NotSet:
					lblStatus.Text = Resources.Value_NotSet;
					break;
				case TokenState.Valid:
					lblStatus.Text = Resources.Value_Valid;
					break;
				case TokenState.Invalid:
					lblStatus.Text = Resources.Value_Invalid;
					break;
			}

			if (t.Stream != null)
				lblStream.Text = string.Format("{0}: {1}", t.Index, t.Stream.Name);
			else
				lblStream.Text = string.Format("{0}: {1}", t.Index, Resources.OutPortInfoPanel_NoStream);

			lblDataType.Text = (p.SupportedType != null) ? DataTypeTools.BuildTypeName(p.SupportedType) : Resources.OutPortInfoPanel_NotCommitted;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			Label lblHead;
			ComponentResourceManager resources = new ComponentResourceManager(typeof(OutPortInfoPanel));
			Label label1;
			Label label2;
			Label label4;
			GroupBox grpCompatibility;
			Label label5;
			Label label3;
			lblCompatibility = new Label();
			lblPortName = new Label();
			lblPortID = new Label();
			lblStatus = new Label();
			lblHeadLine = new Label();
			lblDataType = new Label();
			lblStream = new Label();
			lblHead = new Label();
			label1 = new Label();
			label2 = new Label();
			label4 = new Label();
			grpCompatibility = new GroupBox();
			label5 = new Label();
			label3 = new Label();
			grpCompatibility.SuspendLayout();
			this.SuspendLayout();

			resources.ApplyResources(lblHead, "lblHead");
			lblHead.Image = Resources.img_OutPort;
			lblHead.Name = "lblHead";

			resources.ApplyResources(label1, "label1");
			label1.Name = "label1";

			resources.ApplyResources(label2, "label2");
			label2.Name = "label2";

			resources.ApplyResources(label4, "label4");
			label4.Name = "label4";

			resources.ApplyResources(grpCompatibility, "grpCompatibility");
			grpCompatibility.Controls.Add(lblCompatibility);
			grpCompatibility.Name = "grpCompatibility";
			grpCompatibility.TabStop = false;

			resources.ApplyResources(lblCompatibility, "lblCompatibility");
			lblCompatibility.AutoEllipsis = true;
			lblCompatibility.ForeColor = SystemColors.ControlDarkDark;
			lblCompatibility.Name = "lblCompatibility";

			resources.ApplyResources(label5, "label5");
			label5.Name = "label5";

			resources.ApplyResources(label3, "label3");
			label3.Name = "label3";

			resources.ApplyResources(lblPortName, "lblPortName");
			lblPortName.AutoEllipsis = true;
			lblPortName.Name = "lblPortName";

			resources.ApplyResources(lblPortID, "lblPortID");
			lblPortID.AutoEllipsis = true;
			lblPortID.Name = "lblPortID";

			resources.ApplyResources(lblStatus, "lblStatus");
			lblStatus.AutoEllipsis = true;
			lblStatus.Name = "lblStatus";

			resources.ApplyResources(lblHeadLine, "lblHeadLine");
			lblHeadLine.BackColor = SystemColors.GradientActiveCaption;
			lblHeadLine.Name = "lblHeadLine";

			resources.ApplyResources(lblDataType, "lblDataType");
			lblDataType.AutoEllipsis = true;
			lblDataType.Name = "lblDataType";

			resources.ApplyResources(lblStream, "lblStream");
			lblStream.AutoEllipsis = true;
			lblStream.Name = "lblStream";

			resources.ApplyResources(this, "$this");
			this.BackColor = SystemColors.Window;
			this.Controls.Add(lblStream);
			this.Controls.Add(label3);
			this.Controls.Add(lblDataType);
			this.Controls.Add(label5);
			this.Controls.Add(lblHeadLine);
			this.Controls.Add(grpCompatibility);
			this.Controls.Add(lblStatus);
			this.Controls.Add(lblPortID);
			this.Controls.Add(lblPortName);
			this.Controls.Add(label4);
			this.Controls.Add(label2);
			this.Controls.Add(label1);
			this.Controls.Add(lblHead);
			this.MinimumSize = new Size(110, 204);
			this.Name = "OutPortInfoPanel";
			grpCompatibility.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
