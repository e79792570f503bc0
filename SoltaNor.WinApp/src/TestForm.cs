/*
 * Windows Forms window that lists the registered node types, runs tests on all of them or on the
 * selected ones through a test bench, and shows the resulting messages in a filterable log. The
 * constructor restores the window geometry from property storage, builds the bench and subscribes
 * to its start, finish and message events, then registers the node types and fills the list. Each
 * bench message becomes an EventItem that is kept in a master list and counted by severity. The
 * list view shows only the items whose severity checkbox is ticked, and it is rebuilt from the
 * master list whenever a filter changes. StartNewTest runs before each batch, and closing the form
 * writes the window state back.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SoltaNor.Core;
using SoltaNor.Persistence;
using SoltaNor.Test;

namespace SoltaNor.WinApp
{
	internal class TestForm : Form
	{
		private readonly IPropertyStorage ps;
		private readonly TestBench bench;
		private readonly NodeFactory factory;

		/// <summary>
		/// These counters are reset by StartNewTest and raised by bench_TestMessage.
		/// bench_TestFinished reads them to pick the status icon, and the summary message box
		/// reports them.
		/// </summary>
		private int infoCnt, warningCnt, errorCnt;

		private System.ComponentModel.IContainer components;
		private ListBox lstNodes;
		private Button btnAll;
		private Splitter splitter1;
		private Splitter splitter2;
		private Panel panelVisualTest;
		private ListView logListView;
		private Panel panelLog;
		private ColumnHeader colId;
		private ImageList imgList;
		private CheckBox chkGroup;
		private ColumnHeader colDescr;
		private CheckBox chkInfo;
		private CheckBox chkWarning;
		private CheckBox chkError;
		private Label lblStatus;
		private Button btnTest;
		private Splitter splitter3;
		private TabControl tabTestViewPorts;
		private ColumnHeader colNodeName;
		private Panel panelTop;
		private ColumnHeader colTestName;

		/// <summary>
		/// Holds every event of the current run whether or not it is shown, so FilterItems can
		/// rebuild the filtered list view from it.
		/// </summary>
		private readonly IList<EventItem> items = new List<EventItem>();

		public TestForm(string basePath, string userPath, IPropertyStorage ps)
		{
			this.ps = ps;
			InitializeComponent();
			this.Disposed += TestForm_Disposed;
			// The second argument of each read is the value used when nothing is stored: position
			// 100,100 and a client size of 640×400.
			Location = new System.Drawing.Point(
				ps.ReadPropertyAsInt32("TestForm_X", 100),
				ps.ReadPropertyAsInt32("TestForm_Y", 100));
			ClientSize = new System.Drawing.Size(
				ps.ReadPropertyAsInt32("TestForm_Width", 640),
				ps.ReadPropertyAsInt32("TestForm_Height", 400));
			WindowState = ps.ReadPropertyAsEnum<FormWindowState>("TestForm_WindowState", FormWindowState.Normal);

			// The visual test panel is handed to the bench. The event handlers are attached before
			// the default test cases are added.
			bench = new TestBench(basePath, userPath, panelVisualTest);
			bench.TestStart += bench_TestStart;
			bench.TestFinished += bench_TestFinished;
			bench.TestMessage += bench_TestMessage;
			bench.AddDefaultTestCases();

			// The factory is built from bench.Runtime, so the bench must exist first.
			factory = new NodeFactory(bench.Runtime);

			// Registration must come before ShowNodeTypes, which reads factory.NodeTypeWrappers.
			factory.RegisterAllAvailableNodes(new string[0], new string[0], true, true);
			ShowNodeTypes();
		}

		private void TestForm_Disposed(object sender, EventArgs e)
		{
			// The bench is disposed together with the form.
			bench.Dispose();
		}

		private void ShowNodeTypes()
		{
			foreach (var item in factory.NodeTypeWrappers)
			{
				lstNodes.Items.Add(item);
			}
		}

		private void bench_TestMessage(object sender, TestEventArgs tea)
		{
			var logItem = new EventItem(this, tea);
			items.Add(logItem);
			FilteredAddLogItem(logItem);

			// Event types other than the three listed are stored in items but are not counted.
			switch (tea.EventType)
			{
				case TestEventTyp.Info:
					++infoCnt;
					break;

				case TestEventTyp.Warning:
					++warningCnt;
					break;

				case TestEventTyp.Error:
					++errorCnt;
					break;
			}
		}

		private void bench_TestFinished(object sender, TestEventArgs tea)
		{
			// Errors outrank warnings, which outrank success. For example, 0 errors and 2 warnings
			// give "warn". Each key matches an image name in imgList.
			if (errorCnt > 0)
			{
				lblStatus.ImageKey = "error";
			}
			else if (warningCnt > 0)
			{
				lblStatus.ImageKey = "warn";
			}
			else
			{
				lblStatus.ImageKey = "ok";
			}
		}

		private void bench_TestStart(object sender, TestEventArgs tea)
		{
			lblStatus.ImageKey = "run";
		}

		private void btnAll_Click(object sender, EventArgs e)
		{
			StartNewTest();
			int cnt = 0;
			// Every entry in the node list is tested, in the list's sorted order. cnt counts node
			// types, while the test case totals come from the bench.
			foreach (NodeFactory.NodeTypeWrapper tw in lstNodes.Items)
			{
				bench.Test(tw.Type);
				++cnt;
			}
			MessageBox.Show(
				String.Format(
					"{0} Knoten getestet.\n\n{1} Typentests\n{2} Instanztests\n\n{3} Infomeldungen\n{4} Warnmeldungen\n{5} Fehlermeldungen",
					cnt, bench.CountTypeTestCases, bench.CountInstanceTestCases, infoCnt, warningCnt, errorCnt),
				"Tests abgeschlossen",
				MessageBoxButtons.OK,
				MessageBoxIcon.Information);
		}

		private void btnTest_Click(object sender, EventArgs e)
		{
			StartNewTest();
			int cnt = 0;
			// Only the selected entries are tested. With nothing selected, the summary still
			// appears and shows 0 nodes.
			foreach (NodeFactory.NodeTypeWrapper tw in lstNodes.SelectedItems)
			{
				bench.Test(tw.Type);
				++cnt;
			}
			MessageBox.Show(
				String.Format(
					"{0} Knoten getestet.\n\n{1} Typentests\n{2} Instanztests\n\n{3} Infomeldungen\n{4} Warnmeldungen\n{5} Fehlermeldungen",
					cnt, bench.CountTypeTestCases, bench.CountInstanceTestCases, infoCnt, warningCnt, errorCnt),
				"Tests abgeschlossen",
				MessageBoxButtons.OK,
				MessageBoxIcon.Information);
		}

		private void chkGroup_CheckedChanged(object sender, EventArgs e)
		{
			// The view is emptied before ShowGroups is toggled, and FilterItems then re-adds the
			// visible items.
			logListView.Items.Clear();
			logListView.ShowGroups = chkGroup.Checked;
			FilterItems();
		}

		private void Filter_CheckedChanged(object sender, EventArgs e)
		{
			FilterItems();
		}

		private void FilterItems()
		{
			logListView.Items.Clear();
			foreach (var item in items)
			{
				FilteredAddLogItem(item);
			}
		}

		/// <summary>
		/// Groups 0, 1 and 2 hold info, warning and error rows, matching the EventItem constructor.
		/// The group is set again after Add. Items of any other type are never shown.
		/// </summary>
		private void FilteredAddLogItem(EventItem li)
		{
			var i = li.ListViewItem;
			switch (li.Typ)
			{
				case TestEventTyp.Info:
					if (chkInfo.Checked)
					{
						logListView.Items.Add(i);
						i.Group = logListView.Groups[0];
					}
					break;
				case TestEventTyp.Warning:
					if (chkWarning.Checked)
					{
						logListView.Items.Add(i);
						i.Group = logListView.Groups[1];
					}
					break;
				case TestEventTyp.Error:
					if (chkError.Checked)
					{
						logListView.Items.Add(i);
						i.Group = logListView.Groups[2];
					}
					break;
			}
		}

		private void StartNewTest()
		{
			// idCounter is static, so this resets the numbering shared by all EventItem instances.
			// The next event gets id 0.
			EventItem.idCounter = 0;
			items.Clear();
			logListView.Items.Clear();
			infoCnt = 0;
			warningCnt = 0;
			errorCnt = 0;
		}

		private void TestForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// A minimized state is not stored. Size and position are stored only in the normal
			// state, so maximized bounds never overwrite the saved normal bounds.
			if (WindowState != FormWindowState.Minimized)
			{
				ps.WritePropertyEnum("TestForm_WindowState", WindowState);
			}
			if (WindowState == FormWindowState.Normal)
			{
				ps.WriteProperty("TestForm_Width", ClientSize.Width);
				ps.WriteProperty("TestForm_Height", ClientSize.Height);
				ps.WriteProperty("TestForm_X", Location.X);
				ps.WriteProperty("TestForm_Y", Location.Y);
			}
		}

		private void logListView_DoubleClick(object sender, EventArgs e)
		{
			if (logListView.SelectedItems.Count > 0)
			{
				var li = logListView.SelectedItems[0];
				// The EventItem constructor sets Tag to the item itself, so this cast recovers the
				// full event for the dialog.
				var dlg = new TestResultDialog((EventItem)li.Tag);
				dlg.ShowDialog(this);
			}
		}

		private void panelVisualTest_Paint(object sender, PaintEventArgs e)
		{
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Vom Windows Form-Designer generierter Code

		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Windows.Forms.Panel panelLeft;
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TestForm));
			this.btnTest = new System.Windows.Forms.Button();
			this.btnAll = new System.Windows.Forms.Button();
			this.lstNodes = new System.Windows.Forms.ListBox();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.splitter2 = new System.Windows.Forms.Splitter();
			this.panelVisualTest = new System.Windows.Forms.Panel();
			this.logListView = new System.Windows.Forms.ListView();
			this.colId = new System.Windows.Forms.ColumnHeader();
			this.colTestName = new System.Windows.Forms.ColumnHeader();
			this.colNodeName = new System.Windows.Forms.ColumnHeader();
			this.colDescr = new System.Windows.Forms.ColumnHeader();
			this.imgList = new System.Windows.Forms.ImageList(this.components);
			this.panelLog = new System.Windows.Forms.Panel();
			this.lblStatus = new System.Windows.Forms.Label();
			this.chkError = new System.Windows.Forms.CheckBox();
			this.chkWarning = new System.Windows.Forms.CheckBox();
			this.chkInfo = new System.Windows.Forms.CheckBox();
			this.chkGroup = new System.Windows.Forms.CheckBox();
			this.splitter3 = new System.Windows.Forms.Splitter();
			this.tabTestViewPorts = new System.Windows.Forms.TabControl();
			this.panelTop = new System.Windows.Forms.Panel();
			panelLeft = new System.Windows.Forms.Panel();
			panelLeft.SuspendLayout();
			this.panelLog.SuspendLayout();
			this.panelTop.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelLeft
			// 
			resources.ApplyResources(panelLeft, "panelLeft");
			panelLeft.Controls.Add(this.btnTest);
			panelLeft.Controls.Add(this.btnAll);
			panelLeft.Controls.Add(this.lstNodes);
			panelLeft.Name = "panelLeft";
			// 
			// btnTest
			// 
			resources.ApplyResources(this.btnTest, "btnTest");
			this.btnTest.Name = "btnTest";
			this.btnTest.UseVisualStyleBackColor = true;
			this.btnTest.Click += new System.EventHandler(this.btnTest_Click);
			// 
			// btnAll
			// 
			resources.ApplyResources(this.btnAll, "btnAll");
			this.btnAll.Name = "btnAll";
			this.btnAll.UseVisualStyleBackColor = true;
			this.btnAll.Click += new System.EventHandler(this.btnAll_Click);
			// 
			// lstNodes
			// 
			resources.ApplyResources(this.lstNodes, "lstNodes");
			this.lstNodes.FormattingEnabled = true;
			this.lstNodes.Name = "lstNodes";
			this.lstNodes.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.lstNodes.Sorted = true;
			// 
			// splitter1
			// 
			resources.ApplyResources(this.splitter1, "splitter1");
			this.splitter1.Name = "splitter1";
			this.splitter1.TabStop = false;
			// 
			// splitter2
			// 
			resources.ApplyResources(this.splitter2, "splitter2");
			this.splitter2.Name = "splitter2";
			this.splitter2.TabStop = false;
			// 
			// panelVisualTest
			// 
			resources.ApplyResources(this.panelVisualTest, "panelVisualTest");
			this.panelVisualTest.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panelVisualTest.Name = "panelVisualTest";
			this.panelVisualTest.Paint += new System.Windows.Forms.PaintEventHandler(this.panelVisualTest_Paint);
			// 
			// logListView
			// 
			resources.ApplyResources(this.logListView, "logListView");
			this.logListView.AllowColumnReorder = true;
			this.logListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colId,
            this.colTestName,
            this.colNodeName,
            this.colDescr});
			this.logListView.FullRowSelect = true;
			this.logListView.Groups.AddRange(new System.Windows.Forms.ListViewGroup[] {
            ((System.Windows.Forms.ListViewGroup)(resources.GetObject("logListView.Groups"))),
            ((System.Windows.Forms.ListViewGroup)(resources.GetObject("logListView.Groups1"))),
            ((System.Windows.Forms.ListViewGroup)(resources.GetObject("logListView.Groups2")))});
			this.logListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.logListView.MultiSelect = false;
			this.logListView.Name = "logListView";
			this.logListView.ShowGroups = false;
			this.logListView.ShowItemToolTips = true;
			this.logListView.SmallImageList = this.imgList;
			this.logListView.UseCompatibleStateImageBehavior = false;
			this.logListView.View = System.Windows.Forms.View.Details;
			this.logListView.DoubleClick += new System.EventHandler(this.logListView_DoubleClick);
			// 
			// colId
			// 
			resources.ApplyResources(this.colId, "colId");
			// 
			// colTestName
			// 
			resources.ApplyResources(this.colTestName, "colTestName");
			// 
			// colNodeName
			// 
			resources.ApplyResources(this.colNodeName, "colNodeName");
			// 
			// colDescr
			// 
			resources.ApplyResources(this.colDescr, "colDescr");
			// 
			// imgList
			// 
			this.imgList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgList.ImageStream")));
			this.imgList.TransparentColor = System.Drawing.Color.Fuchsia;
			this.imgList.Images.SetKeyName(0, "ok");
			this.imgList.Images.SetKeyName(1, "info");
			this.imgList.Images.SetKeyName(2, "warn");
			this.imgList.Images.SetKeyName(3, "error");
			this.imgList.Images.SetKeyName(4, "pause");
			this.imgList.Images.SetKeyName(5, "run");
			// 
			// panelLog
			// 
			resources.ApplyResources(this.panelLog, "panelLog");
			this.panelLog.Controls.Add(this.lblStatus);
			this.panelLog.Controls.Add(this.chkError);
			this.panelLog.Controls.Add(this.chkWarning);
			this.panelLog.Controls.Add(this.chkInfo);
			this.panelLog.Controls.Add(this.chkGroup);
			this.panelLog.Controls.Add(this.logListView);
			this.panelLog.Name = "panelLog";
			// 
			// lblStatus
			// 
			resources.ApplyResources(this.lblStatus, "lblStatus");
			this.lblStatus.ImageList = this.imgList;
			this.lblStatus.Name = "lblStatus";
			// 
			// chkError
			// 
			resources.ApplyResources(this.chkError, "chkError");
			this.chkError.Checked = true;
			this.chkError.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkError.ImageList = this.imgList;
			this.chkError.Name = "chkError";
			this.chkError.UseVisualStyleBackColor = true;
			this.chkError.CheckedChanged += new System.EventHandler(this.Filter_CheckedChanged);
			// 
			// chkWarning
			// 
			resources.ApplyResources(this.chkWarning, "chkWarning");
			this.chkWarning.Checked = true;
			this.chkWarning.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkWarning.ImageList = this.imgList;
			this.chkWarning.Name = "chkWarning";
			this.chkWarning.UseVisualStyleBackColor = true;
			this.chkWarning.CheckedChanged += new System.EventHandler(this.Filter_CheckedChanged);
			// 
			// chkInfo
			// 
			resources.ApplyResources(this.chkInfo, "chkInfo");
			this.chkInfo.Checked = true;
			this.chkInfo.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkInfo.ImageList = this.imgList;
			this.chkInfo.Name = "chkInfo";
			this.chkInfo.UseVisualStyleBackColor = true;
			this.chkInfo.CheckedChanged += new System.EventHandler(this.Filter_CheckedChanged);
			// 
			// chkGroup
			// 
			resources.ApplyResources(this.chkGroup, "chkGroup");
			this.chkGroup.Image = global::SoltaNor.WinApp.Properties.Resources.img_BuildGroup;
			this.chkGroup.Name = "chkGroup";
			this.chkGroup.CheckedChanged += new System.EventHandler(this.chkGroup_CheckedChanged);
			// 
			// splitter3
			// 
			resources.ApplyResources(this.splitter3, "splitter3");
			this.splitter3.Name = "splitter3";
			this.splitter3.TabStop = false;
			// 
			// tabTestViewPorts
			// 
			resources.ApplyResources(this.tabTestViewPorts, "tabTestViewPorts");
			this.tabTestViewPorts.Name = "tabTestViewPorts";
			this.tabTestViewPorts.SelectedIndex = 0;
			// 
			// panelTop
			// 
			resources.ApplyResources(this.panelTop, "panelTop");
			this.panelTop.Controls.Add(this.tabTestViewPorts);
			this.panelTop.Controls.Add(this.splitter3);
			this.panelTop.Controls.Add(this.panelVisualTest);
			this.panelTop.Name = "panelTop";
			// 
			// TestForm
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.panelLog);
			this.Controls.Add(this.splitter2);
			this.Controls.Add(this.panelTop);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(panelLeft);
			this.Name = "TestForm";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.TestForm_FormClosing);
			panelLeft.ResumeLayout(false);
			this.panelLog.ResumeLayout(false);
			this.panelTop.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region Definition einer Ereigniszeile

		/// <summary>
		/// Represents one log row. It builds a ListViewItem with the columns id, test name, node
		/// type and message, and keeps the original event data for the detail dialog.
		/// </summary>
		public class EventItem
		{
			public static int idCounter;
			private readonly TestForm parent;
			private readonly String testName;
			private readonly TestEventTyp typ;
			private readonly Type nodeType;
			private readonly int id;
			private readonly String message;
			private readonly Exception e;
			private readonly ListViewItem i;

			public EventItem(TestForm parent, String testName, Type nodeType, TestEventTyp type, String message, Exception e)
			{
				this.parent = parent;
				// Post-increment hands out the current counter value, so the first item after a
				// reset gets id 0.
				this.id = EventItem.idCounter++;
				this.testName = testName;
				this.nodeType = nodeType;
				this.typ = type;
				this.message = message;
				this.e = e;

				// A null node type leaves the node column empty instead of failing.
				String nodename = (nodeType != null)
					? nodeType.ToString()
					: "";
				this.i = new ListViewItem(
					new String[] { id.ToString(), testName, nodename, message });
				// Sets the icon key and initial group by severity. Any other type gets neither.
				switch (type)
				{
					case TestEventTyp.Info:
						i.ImageKey = "info";
						i.Group = parent.logListView.Groups[0];
						break;
					case TestEventTyp.Warning:
						i.ImageKey = "warn";
						i.Group = parent.logListView.Groups[1];
						break;
					case TestEventTyp.Error:
						i.ImageKey = "error";
						i.Group = parent.logListView.Groups[2];
						break;
				}
				i.Tag = this;
			}

			/// <summary>
			/// Copies the event's fields from the bench arguments into the main constructor.
			/// </summary>
			public EventItem(TestForm parent, TestEventArgs args)
				: this(parent, args.TestName, args.NodeType, args.EventType, args.Message, args.Exception)
			{ }

			public ListViewItem ListViewItem
			{
				get { return i; }
			}

			public TestEventTyp Typ
			{
				get { return typ; }
			}

			public String TestName
			{
				get { return testName; }
			}

			public Type NodeType
			{
				get { return nodeType; }
			}

			public String Message
			{
				get { return message; }
			}

			public Exception Exception
			{
				get { return e; }
			}
		}

		#endregion
	}
}
