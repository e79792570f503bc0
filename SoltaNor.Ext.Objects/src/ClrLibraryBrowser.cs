/*
 * A Windows Forms control for browsing what is loaded in the current AppDomain: the user picks an
 * assembly, sees its types in a tree and sees the members of the selected type in a list.
 * InitAssemblies fills the combo box. Choosing an entry sets Assembly, which rebuilds the tree
 * through InitTypes. Selecting a tree node sets Type, which fills the member list through
 * InitMembers and also switches Assembly to that type's assembly. The control listens to
 * AppDomain.AssemblyLoad to refresh as assemblies load, and raises TypeDrag or MemberDrag when a
 * tagged node or item is dragged.
 */
namespace SoltaNor.Ext.Objects
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Forms;

    public class ClrLibraryBrowser : UserControl
    {
        /// <summary>
        /// Kept in the same sorted order as the combo box items. The combo box holds only caption
        /// strings, so cmbAssembly_SelectedIndexChanged maps a selection back to an Assembly by
        /// comparing captions against this list.
        /// </summary>
        private readonly List<Assembly> assemblies = new List<Assembly>();
        /// <summary>
        /// Maps a namespace caption to its top-level tree node during one rebuild, so types of the
        /// same namespace share one node; it is cleared at the start of every rebuild.
        /// </summary>
        private readonly Dictionary<string, TreeNode> nameSpaces = new Dictionary<string, TreeNode>();
        /// <summary>
        /// Static, so one image list is shared by every instance. All icons below are chosen by
        /// string key from it.
        /// </summary>
        private static readonly ImageList imgList = ClrTools.CreateInteractionSymbolList();
        private Assembly assembly;
        private Type type;
        private IContainer components;
        private TreeView treeTypes;
        private Splitter splitter;
        private Panel panelTop;
        private ComboBox cmbAssembly;
        private Label lblAssemblyPic;
        private ListView listMembers;
        private ColumnHeader colName;
        private Button btnSearch;
        private Label lblSearchPic;
        private TextBox txtSearch;
        private Button btnExpandAll;
        private Button btnCollapseAll;
        private CheckBox chkGroup;

        public ClrLibraryBrowser()
        {
            this.InitializeComponent();
            this.lblAssemblyPic.ImageList = imgList;
            this.lblAssemblyPic.ImageKey = "Assembly";
            this.lblSearchPic.ImageList = imgList;
            this.lblSearchPic.ImageKey = "Filter";
            this.btnSearch.ImageList = imgList;
            this.btnSearch.ImageKey = "Search";
            this.btnCollapseAll.ImageList = imgList;
            this.btnCollapseAll.ImageKey = "Expanded";
            this.btnExpandAll.ImageList = imgList;
            this.btnExpandAll.ImageKey = "Collapsed";
            this.chkGroup.ImageList = imgList;
            this.chkGroup.ImageKey = "Group";
            this.treeTypes.ImageList = imgList;
            this.treeTypes.ImageKey = "Class";
            this.listMembers.SmallImageList = imgList;
            // The AppDomain outlives this control and its event keeps a reference to this
            // instance, which is why the Disposed handler below removes the subscription.
            AppDomain.CurrentDomain.AssemblyLoad += new AssemblyLoadEventHandler(this.CurrentDomain_AssemblyLoad);
            this.Disposed += new EventHandler(this.ClrLibraryBrowser_Disposed);
            this.HandleCreated += new EventHandler(this.ClrLibraryBrowser_HandleCreated);
            // Runs before any window handle exists, so the combo box and tree are filled up front;
            // the HandleCreated handler fills them again to catch loads the AssemblyLoad handler
            // skipped.
            this.InitAssemblies();
        }

        private void ClrLibraryBrowser_HandleCreated(object sender, EventArgs e)
        {
            // Loads that happened before the handle existed are picked up here.
            this.InitAssemblies();
        }

        private void ClrLibraryBrowser_Disposed(object sender, EventArgs e)
        {
            // Removal works because a new delegate to the same instance method compares equal to
            // the one added in the constructor.
            AppDomain.CurrentDomain.AssemblyLoad -= new AssemblyLoadEventHandler(this.CurrentDomain_AssemblyLoad);
        }

        /// <summary>
        /// AssemblyLoad is raised on whichever thread loads the assembly. Invoke marshals the
        /// refresh to the UI thread and blocks the loading thread until it finishes. Invoke cannot
        /// run without a window handle, hence the check; skipped loads are picked up on
        /// HandleCreated.
        /// </summary>
        private void CurrentDomain_AssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
            if (this.IsHandleCreated)
            {
                this.Invoke(new ThreadStart(this.InitAssemblies));
            }
        }

        public event EventHandler<TypeDragEventArgs> TypeDrag;

        public event EventHandler<MemberDragEventArgs> MemberDrag;

        /// <summary>
        /// The setter is private; outside code chooses an assembly indirectly by setting Type. A
        /// change enables the tree only for a non-null assembly and rebuilds it.
        /// </summary>
        public Assembly Assembly
        {
            get
            {
                return this.assembly;
            }
            private set
            {
                if (this.assembly != value)
                {
                    this.assembly = value;
                    string caption = ClrTools.GetAssemblyCaption(this.assembly);
                    // The caption is pushed into the combo box only when it differs, so a change
                    // that came from the combo box itself is not written back to it.
                    if (this.assembly != null && !caption.Equals(this.cmbAssembly.SelectedItem))
                    {
                        this.cmbAssembly.SelectedItem = caption;
                    }
                    this.treeTypes.Enabled = this.assembly != null;
                    this.InitTypes();
                }
            }
        }

        /// <summary>
        /// Setting a non-null type first switches Assembly to the type's assembly, which rebuilds
        /// the tree when the assembly changes, and then fills the member list. Setting null clears
        /// the member list but keeps the current assembly.
        /// </summary>
        public Type Type
        {
            get
            {
                return this.type;
            }
            set
            {
                if (this.type != value)
                {
                    this.type = value;
                    if (this.type != null)
                    {
                        this.Assembly = this.type.Assembly;
                    }
                    this.InitMembers();
                }
            }
        }

        /// <summary>
        /// The tree view is passed along with the type so a handler has a control to start a drag
        /// operation from.
        /// </summary>
        protected void OnTypeDrag(Type t)
        {
            if (this.TypeDrag != null)
            {
                this.TypeDrag(this, new TypeDragEventArgs(t, this.treeTypes));
            }
        }

        /// <summary>
        /// Same as OnTypeDrag, with the member list as the source control.
        /// </summary>
        protected void OnMemberDrag(MemberInfo m)
        {
            if (this.MemberDrag != null)
            {
                this.MemberDrag(this, new MemberDragEventArgs(m, this.listMembers));
            }
        }

        /// <summary>
        /// Rebuilds the list from every assembly currently in the AppDomain, sorted by caption, and
        /// refills the combo box in that same order so indexes and captions line up with the list.
        /// </summary>
        private void InitAssemblies()
        {
            this.assemblies.Clear();
            this.assemblies.AddRange(AppDomain.CurrentDomain.GetAssemblies());
            this.assemblies.Sort(
                delegate(Assembly a1, Assembly a2)
                {
                    return ClrTools.GetAssemblyCaption(a1).CompareTo(ClrTools.GetAssemblyCaption(a2));
                });
            this.cmbAssembly.Items.Clear();
            this.assemblies.ForEach(
                delegate(Assembly a)
                {
                    this.cmbAssembly.Items.Add(ClrTools.GetAssemblyCaption(a));
                });
            // If the current assembly has vanished from the list, clearing it through the setter
            // also rebuilds the tree. Otherwise the setter would see no change, so the tree is
            // rebuilt directly.
            if (this.Assembly != null && !this.assemblies.Contains(this.Assembly))
            {
                this.Assembly = null;
            }
            else
            {
                this.InitTypes();
            }
            // Clearing the combo items dropped its selection. Restoring it raises
            // SelectedIndexChanged, which resolves to the same assembly, and the setter ignores it
            // because the value is unchanged.
            if (this.Assembly != null)
            {
                this.cmbAssembly.SelectedItem = ClrTools.GetAssemblyCaption(this.Assembly);
            }
        }

        /// <summary>
        /// InitTypesWithSearch passes false and InitTypes passes true; in the tree view, nested
        /// types are added separately under their declaring type by GatherSubTypes.
        /// </summary>
        private static IEnumerable<Type> GoodTypes(Assembly a, bool noNested)
        {
            return ClrTools.GetTypes(a, noNested);
        }

        private static IEnumerable<Type> GoodNestedTypes(Type t)
        {
            return ClrTools.GetTypes(t);
        }

        /// <summary>
        /// Builds a flat, filtered view. Both the search text and each type's full name are
        /// lower-cased, so matching is a case-insensitive substring test. For example, "list"
        /// matches both System.Collections.Generic.List`1 and System.Windows.Forms.ListView.
        /// Matches are grouped under namespace nodes and everything is expanded.
        /// </summary>
        private void InitTypesWithSearch()
        {
            string s = this.txtSearch.Text.ToLower();
            this.nameSpaces.Clear();
            this.treeTypes.BeginUpdate();
            this.treeTypes.Nodes.Clear();
            if (this.Assembly != null)
            {
                List<Type> list = new List<Type>(GoodTypes(this.Assembly, false));
                list.Sort(
                    delegate(Type t1, Type t2)
                    {
                        return t1.FullName.CompareTo(t2.FullName);
                    });
                List<TreeNode> list2 = new List<TreeNode>();
                foreach (Type type in list)
                {
                    if (type.FullName.ToLower().Contains(s))
                    {
                        string caption = ClrTools.GetNamespaceCaption(type.Namespace);
                        TreeNode node;
                        if (!this.nameSpaces.ContainsKey(caption))
                        {
                            node = new TreeNode(caption, 14, 14);
                            node.Tag = caption;
                            // Types are sorted by full name, so namespace nodes are collected in
                            // the order they first appear. They are attached to the tree only
                            // after all of them are built, inside BeginUpdate.
                            list2.Add(node);
                            this.nameSpaces.Add(caption, node);
                        }
                        else
                        {
                            node = this.nameSpaces[caption];
                        }
                        int imageIndex = ClrTools.ImageIndex(type);
                        TreeNode t = new TreeNode(ClrTools.GetTypeCaption(type), imageIndex, imageIndex);
                        node.Nodes.Add(t);
                        t.Tag = type;
                    }
                }
                foreach (TreeNode node2 in list2)
                {
                    this.treeTypes.Nodes.Add(node2);
                }
                this.treeTypes.ExpandAll();
            }
            this.treeTypes.EndUpdate();
        }

        /// <summary>
        /// Non-empty search text switches to the flat search view. Otherwise it builds the
        /// hierarchical tree, with nested types below their declaring types and every node left
        /// collapsed.
        /// </summary>
        private void InitTypes()
        {
            if (this.txtSearch.Text.Length > 0)
            {
                this.InitTypesWithSearch();
            }
            else
            {
                this.nameSpaces.Clear();
                this.treeTypes.SuspendLayout();
                this.treeTypes.Nodes.Clear();
                if (this.Assembly != null)
                {
                    List<Type> list = new List<Type>(GoodTypes(this.Assembly, true));
                    list.Sort(
                        delegate(Type t1, Type t2)
                        {
                            return t1.FullName.CompareTo(t2.FullName);
                        });
                    List<TreeNode> list2 = new List<TreeNode>();
                    foreach (Type type in list)
                    {
                        string caption = ClrTools.GetNamespaceCaption(type.Namespace);
                        TreeNode namespaceNode;
                        if (!this.nameSpaces.ContainsKey(caption))
                        {
                            namespaceNode = new TreeNode(caption, 14, 14);
                            namespaceNode.Tag = caption;
                            list2.Add(namespaceNode);
                            this.nameSpaces.Add(caption, namespaceNode);
                        }
                        else
                        {
                            namespaceNode = this.nameSpaces[caption];
                        }
                        int imageIndex = ClrTools.ImageIndex(type);
                        TreeNode typeNode = new TreeNode(ClrTools.GetTypeCaption(type, false), imageIndex, imageIndex);
                        namespaceNode.Nodes.Add(typeNode);
                        typeNode.Tag = type;
                        // Nested types are added recursively below this type's node.
                        GatherSubTypes(type, typeNode);
                    }
                    foreach (TreeNode node2 in list2)
                    {
                        this.treeTypes.Nodes.Add(node2);
                    }
                }
                this.treeTypes.ResumeLayout(true);
            }
        }

        /// <summary>
        /// Recurses once per nesting level, sorting each level by full name. For a type Ns.Outer
        /// with nested Ns.Outer+B and Ns.Outer+A, A is added before B, and each of them is then
        /// searched for its own nested types.
        /// </summary>
        private static void GatherSubTypes(Type t, TreeNode tn)
        {
            List<Type> list = new List<Type>(GoodNestedTypes(t));
            if (list.Count != 0)
            {
                list.Sort(
                    delegate(Type t1, Type t2)
                    {
                        return t1.FullName.CompareTo(t2.FullName);
                    });
                foreach (Type type in list)
                {
                    int imageIndex = ClrTools.ImageIndex(type);
                    TreeNode node = new TreeNode(ClrTools.GetTypeCaption(type, false), imageIndex, imageIndex);
                    node.Tag = type;
                    tn.Nodes.Add(node);
                    GatherSubTypes(type, node);
                }
            }
        }

        /// <summary>
        /// Collects constructors, events, fields, properties and methods into one list and sorts it
        /// by caption. Each item is tagged with its MemberInfo for dragging, placed in one of the
        /// named groups created in InitializeComponent, and given an icon key for its kind and
        /// static or instance use.
        /// </summary>
        private void InitMembers()
        {
            this.listMembers.BeginUpdate();
            this.listMembers.Items.Clear();
            if (this.Type != null)
            {
                ListViewGroupCollection groups = this.listMembers.Groups;
                ListView.ListViewItemCollection items = this.listMembers.Items;
                items.Clear();
                List<ListViewItem> list = new List<ListViewItem>();
                foreach (ConstructorInfo info in ClrTools.GetConstructors(this.Type))
                {
                    ListViewItem item = new ListViewItem(new string[] { ClrTools.GetConstructorCaption(info, false) }, "Constructor", groups["constructor"]);
                    item.Tag = info;
                    list.Add(item);
                }
                foreach (EventInfo info2 in ClrTools.GetEvents(this.Type))
                {
                    string[] subitems = new string[] { ClrTools.GetEventCaption(info2, false) };
                    // Whether an event is static is read from its add accessor; passing true lets
                    // a non-public accessor be returned.
                    ListViewItem item2 = new ListViewItem(subitems, info2.GetAddMethod(true).IsStatic ? "Event_Static" : "Event", groups["event"]);
                    item2.Tag = info2;
                    list.Add(item2);
                }
                foreach (FieldInfo info3 in ClrTools.GetFields(this.Type))
                {
                    string[] textArray2 = new string[] { ClrTools.GetFieldCaption(info3) };
                    // In an enum, every field except value__ (the runtime's backing field for the
                    // underlying value) gets the EnumItem icon and the enumitem group. value__ and
                    // fields of other types go to the field group, shown as Constant if literal,
                    // otherwise as a static or instance field.
                    ListViewItem item3 = new ListViewItem(textArray2, this.Type.IsEnum && !info3.Name.Equals("value__") ? "EnumItem" : (info3.IsLiteral ? "Constant" : (info3.IsStatic ? "Field_Static" : "Field")), (this.Type.IsEnum && !info3.Name.Equals("value__")) ? groups["enumitem"] : groups["field"]);
                    item3.Tag = info3;
                    list.Add(item3);
                }
                foreach (PropertyInfo info4 in ClrTools.GetProperties(this.Type))
                {
                    string[] subitems = new string[] { ClrTools.GetPropertyCaption(info4, false) };
                    // A writable property takes its static flag from its setter and a read-only
                    // one from its getter; both accessors are looked up including non-public ones.
                    ListViewItem item4 = new ListViewItem(subitems, info4.CanWrite ? info4.GetSetMethod(true).IsStatic ? "Properties_Static" : "Properties" : info4.GetGetMethod(true).IsStatic ? "Properties_Readonly_Static" : "Properties_Readonly", groups["property"]);
                    item4.Tag = info4;
                    list.Add(item4);
                }
                foreach (MethodInfo info5 in ClrTools.GetMethods(this.Type))
                {
                    string[] textArray4 = new string[] { ClrTools.GetMethodCaption(info5, false) };
                    ListViewItem item5 = new ListViewItem(textArray4, info5.IsStatic ? "Method_Static" : "Method", groups["method"]);
                    item5.Tag = info5;
                    list.Add(item5);
                }
                // The sort spans all member kinds. With grouping off the list reads as one
                // alphabetical run; with grouping on, each group shows its items in this order.
                list.Sort(
                    delegate(ListViewItem i1, ListViewItem i2)
                    {
                        return i1.SubItems[0].Text.CompareTo(i2.SubItems[0].Text);
                    });
                list.ForEach(delegate(ListViewItem li)
                {
                    items.Add(li);
                });
            }
            this.listMembers.EndUpdate();
        }

        private static bool IsOverloaded(IEnumerable<MethodInfo> methods, MethodInfo method)
        {
            int num = 0;
            foreach (MethodInfo info in methods)
            {
                if (info.Name == method.Name)
                {
                    num++;
                }
            }
            return (num > 1);
        }

        /// <summary>
        /// The loop does not stop at the first match, so if two assemblies share a caption, the
        /// last one in sorted order is selected.
        /// </summary>
        private void cmbAssembly_SelectedIndexChanged(object sender, EventArgs e)
        {
            foreach (Assembly assembly in this.assemblies)
            {
                if (ClrTools.GetAssemblyCaption(assembly).Equals(this.cmbAssembly.SelectedItem))
                {
                    this.Assembly = assembly;
                }
            }
        }

        private void btnSearch_Click(object sender, EventArgs e)
        {
            this.InitTypes();
        }

        /// <summary>
        /// Enter runs the search; Escape empties the text and rebuilds, returning to the full
        /// hierarchical tree.
        /// </summary>
        private void txtSearch_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                this.btnSearch_Click(this.btnSearch, EventArgs.Empty);
            }
            else if (e.KeyCode == Keys.Escape)
            {
                this.txtSearch.Text = "";
                this.btnSearch_Click(this.btnSearch, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Namespace nodes carry their caption string as Tag rather than a Type, so selecting one
        /// clears Type and empties the member list.
        /// </summary>
        private void treeTypes_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (e.Node.Tag is Type)
            {
                this.Type = (Type)e.Node.Tag;
            }
            else
            {
                this.Type = null;
            }
        }

        private void btnCollapseAll_Click(object sender, EventArgs e)
        {
            this.treeTypes.CollapseAll();
        }

        private void btnExpandAll_Click(object sender, EventArgs e)
        {
            this.treeTypes.ExpandAll();
        }

        /// <summary>
        /// Turns grouping in the member list on or off; the button icon switches between the Group
        /// and Sort images to match.
        /// </summary>
        private void chkGroup_CheckedChanged(object sender, EventArgs e)
        {
            this.listMembers.ShowGroups = this.chkGroup.Checked;
            this.chkGroup.ImageKey = this.chkGroup.Checked ? "Group" : "Sort";
        }

        /// <summary>
        /// Only nodes tagged with a Type raise TypeDrag; dragging a namespace node does nothing.
        /// </summary>
        private void treeTypes_ItemDrag(object sender, ItemDragEventArgs e)
        {
            TreeNode item = e.Item as TreeNode;
            if ((item != null) && (item.Tag is Type))
            {
                this.OnTypeDrag((Type)item.Tag);
            }
        }

        /// <summary>
        /// Only items tagged with a MemberInfo raise MemberDrag.
        /// </summary>
        private void listMembers_ItemDrag(object sender, ItemDragEventArgs e)
        {
            ListViewItem item = e.Item as ListViewItem;
            if ((item != null) && (item.Tag is MemberInfo))
            {
                this.OnMemberDrag((MemberInfo)item.Tag);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout. The Top-docked controls are added to the form in reverse order:
        /// panelTop, added last, docks first at the top, followed by treeTypes and the splitter,
        /// and listMembers fills the rest. The group Name values are the keys InitMembers looks up;
        /// the Header values are only display text.
        /// </summary>
        private void InitializeComponent()
        {
            this.treeTypes = new TreeView();
            this.splitter = new Splitter();
            this.panelTop = new Panel();
            this.chkGroup = new CheckBox();
            this.btnExpandAll = new Button();
            this.btnCollapseAll = new Button();
            this.btnSearch = new Button();
            this.lblSearchPic = new Label();
            this.txtSearch = new TextBox();
            this.cmbAssembly = new ComboBox();
            this.lblAssemblyPic = new Label();
            this.listMembers = new ListView();
            this.colName = new ColumnHeader();
            this.panelTop.SuspendLayout();
            base.SuspendLayout();
            this.treeTypes.BorderStyle = BorderStyle.None;
            this.treeTypes.Dock = DockStyle.Top;
            this.treeTypes.HideSelection = false;
            this.treeTypes.Location = new Point(0, 0x33);
            this.treeTypes.Name = "treeTypes";
            this.treeTypes.Size = new Size(0x137, 190);
            this.treeTypes.TabIndex = 0;
            this.treeTypes.ItemDrag += new ItemDragEventHandler(this.treeTypes_ItemDrag);
            this.treeTypes.AfterSelect += new TreeViewEventHandler(this.treeTypes_AfterSelect);
            this.splitter.Dock = DockStyle.Top;
            this.splitter.Location = new Point(0, 0xf1);
            this.splitter.Name = "splitter";
            this.splitter.Size = new Size(0x137, 4);
            this.splitter.TabIndex = 2;
            this.splitter.TabStop = false;
            this.panelTop.Controls.Add(this.chkGroup);
            this.panelTop.Controls.Add(this.btnExpandAll);
            this.panelTop.Controls.Add(this.btnCollapseAll);
            this.panelTop.Controls.Add(this.btnSearch);
            this.panelTop.Controls.Add(this.lblSearchPic);
            this.panelTop.Controls.Add(this.txtSearch);
            this.panelTop.Controls.Add(this.cmbAssembly);
            this.panelTop.Controls.Add(this.lblAssemblyPic);
            this.panelTop.Dock = DockStyle.Top;
            this.panelTop.Location = new Point(0, 0);
            this.panelTop.Name = "panelTop";
            this.panelTop.Size = new Size(0x137, 0x33);
            this.panelTop.TabIndex = 3;
            this.chkGroup.Appearance = Appearance.Button;
            this.chkGroup.Checked = true;
            this.chkGroup.CheckState = CheckState.Checked;
            this.chkGroup.Location = new Point(0x35, 0x1a);
            this.chkGroup.Margin = new Padding(1, 3, 1, 3);
            this.chkGroup.Name = "chkGroup";
            this.chkGroup.Size = new Size(0x18, 0x16);
            this.chkGroup.TabIndex = 5;
            this.chkGroup.UseVisualStyleBackColor = true;
            this.chkGroup.CheckedChanged += new EventHandler(this.chkGroup_CheckedChanged);
            this.btnExpandAll.ImageAlign = ContentAlignment.MiddleLeft;
            this.btnExpandAll.Location = new Point(0x1c, 0x1a);
            this.btnExpandAll.Margin = new Padding(1, 3, 1, 3);
            this.btnExpandAll.Name = "btnExpandAll";
            this.btnExpandAll.Size = new Size(0x18, 0x16);
            this.btnExpandAll.TabIndex = 4;
            this.btnExpandAll.UseVisualStyleBackColor = true;
            this.btnExpandAll.Click += new EventHandler(this.btnExpandAll_Click);
            this.btnCollapseAll.ImageAlign = ContentAlignment.MiddleLeft;
            this.btnCollapseAll.Location = new Point(3, 0x1a);
            this.btnCollapseAll.Margin = new Padding(1, 3, 1, 3);
            this.btnCollapseAll.Name = "btnCollapseAll";
            this.btnCollapseAll.Size = new Size(0x18, 0x16);
            this.btnCollapseAll.TabIndex = 4;
            this.btnCollapseAll.UseVisualStyleBackColor = true;
            this.btnCollapseAll.Click += new EventHandler(this.btnCollapseAll_Click);
            this.btnSearch.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnSearch.Location = new Point(0x11c, 0x1a);
            this.btnSearch.Margin = new Padding(1, 3, 3, 3);
            this.btnSearch.Name = "btnSearch";
            this.btnSearch.Size = new Size(0x18, 0x16);
            this.btnSearch.TabIndex = 4;
            this.btnSearch.UseVisualStyleBackColor = true;
            this.btnSearch.Click += new EventHandler(this.btnSearch_Click);
            this.lblSearchPic.Location = new Point(0x51, 0x1b);
            this.lblSearchPic.Margin = new Padding(3, 0, 1, 0);
            this.lblSearchPic.Name = "lblSearchPic";
            this.lblSearchPic.Size = new Size(0x12, 20);
            this.lblSearchPic.TabIndex = 3;
            this.txtSearch.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.txtSearch.Location = new Point(0x65, 0x1b);
            this.txtSearch.Margin = new Padding(1, 2, 1, 1);
            this.txtSearch.Name = "txtSearch";
            this.txtSearch.Size = new Size(0xb5, 20);
            this.txtSearch.TabIndex = 2;
            this.txtSearch.PreviewKeyDown += new PreviewKeyDownEventHandler(this.txtSearch_PreviewKeyDown);
            this.cmbAssembly.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.cmbAssembly.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbAssembly.FormattingEnabled = true;
            this.cmbAssembly.Location = new Point(0x17, 3);
            this.cmbAssembly.Margin = new Padding(1, 3, 3, 1);
            this.cmbAssembly.MaxDropDownItems = 20;
            this.cmbAssembly.Name = "cmbAssembly";
            this.cmbAssembly.Size = new Size(0x11d, 0x15);
            this.cmbAssembly.TabIndex = 1;
            this.cmbAssembly.SelectedIndexChanged += new EventHandler(this.cmbAssembly_SelectedIndexChanged);
            this.lblAssemblyPic.Location = new Point(3, 3);
            this.lblAssemblyPic.Margin = new Padding(3, 0, 1, 0);
            this.lblAssemblyPic.Name = "lblAssemblyPic";
            this.lblAssemblyPic.Size = new Size(0x12, 0x15);
            this.lblAssemblyPic.TabIndex = 0;
            this.listMembers.BorderStyle = BorderStyle.None;
            this.listMembers.Columns.AddRange(new ColumnHeader[] { this.colName });
            this.listMembers.Dock = DockStyle.Fill;
            this.listMembers.FullRowSelect = true;
            ListViewGroup[] groups1 = new ListViewGroup[] { new ListViewGroup("Konstruktoren", HorizontalAlignment.Left), new ListViewGroup("Aufzählung", HorizontalAlignment.Left), new ListViewGroup("Felder", HorizontalAlignment.Left), new ListViewGroup("Ereignisse", HorizontalAlignment.Left), new ListViewGroup("Eigenschaften", HorizontalAlignment.Left), new ListViewGroup("Methoden", HorizontalAlignment.Left) };
            groups1[0].Header = "Konstruktoren";
            groups1[0].Name = "constructor";
            groups1[1].Header = "Aufzählung";
            groups1[1].Name = "enumitem";
            groups1[2].Header = "Felder";
            groups1[2].Name = "field";
            groups1[3].Header = "Ereignisse";
            groups1[3].Name = "event";
            groups1[4].Header = "Eigenschaften";
            groups1[4].Name = "property";
            groups1[5].Header = "Methoden";
            groups1[5].Name = "method";
            this.listMembers.Groups.AddRange(groups1);
            this.listMembers.HeaderStyle = ColumnHeaderStyle.None;
            this.listMembers.Location = new Point(0, 0xf5);
            this.listMembers.MultiSelect = false;
            this.listMembers.Name = "listMembers";
            this.listMembers.ShowItemToolTips = true;
            this.listMembers.Size = new Size(0x137, 0xc1);
            this.listMembers.TabIndex = 4;
            this.listMembers.UseCompatibleStateImageBehavior = false;
            this.listMembers.View = View.Details;
            this.listMembers.ItemDrag += new ItemDragEventHandler(this.listMembers_ItemDrag);
            this.colName.Text = "Name";
            this.colName.Width = 400;
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.Controls.Add(this.listMembers);
            base.Controls.Add(this.splitter);
            base.Controls.Add(this.treeTypes);
            base.Controls.Add(this.panelTop);
            base.Name = "ClrLibraryBrowser";
            base.Size = new Size(0x137, 0x1b6);
            this.panelTop.ResumeLayout(false);
            this.panelTop.PerformLayout();
            base.ResumeLayout(false);
        }
    }
}
