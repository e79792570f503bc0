/*
 * Builds the WinForms context menus that the graph editor shows for the graph, a node, a port, an
 * out port's type members and a pin. Most items carry a wrapper object from Actions in their Tag
 * and route clicks to the matching Actions handler. FillWithGuiExtensionItems adds plugin commands
 * from the registered core's CommandLoader, so RegisterGuiCore must run first or those items are
 * left out. GeneratePortMenu2 lists the members of an out port's supported type. Pressing one of
 * them records a descriptor in the shared creations dictionary and starts a drag, and the
 * factory's NodeCreated event later looks that descriptor up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SoltaNor.Core;
using SoltaNor.Ext.Gui;
using SoltaNor.Ext.Visual;
using System.Reflection;
using SoltaNor.Ext.Objects;
using System.Drawing;
using SoltaNor.WinApp.Properties;

namespace SoltaNor.WinApp.Tools
{
    /// <summary>
    /// Ein Fabrik welche Context-Menüs zusammenstellt.
    /// </summary>
    /// <remarks>Für Implementator als Referenz, benutzen als Vorlage für eigene GUI.</remarks>
    static partial class ContextMenuFactory
    {
        /// <summary>
        /// Stays null until RegisterGuiCore is called; while null, FillWithGuiExtensionItems adds
        /// nothing.
        /// </summary>
        private static GUICore core;

        /// <summary>
        /// Built once and shared by all member menus; FillMenuStrip picks each item's image from it
        /// by ClrTools.ImageIndex.
        /// </summary>
        private static readonly ImageList objectsImageList = ClrTools.CreateInteractionSymbolList();

        // contains all creation informations per created instance of ObjectMemberNodeFactory
        private static readonly Dictionary<ICustomNodeFactory, PortMenu2NodeCreationDescriptor> creations =
            new Dictionary<ICustomNodeFactory, PortMenu2NodeCreationDescriptor>();

        /// <summary>
        /// Holds what a member item in the type-member menu needs to create a node. It is stored as
        /// the item's Tag, and the same instance is later the value in creations.
        /// </summary>
        private class PortMenu2NodeCreationDescriptor
        {
            public MemberInfo Member { get; private set; }
            public IGraphDocument Doc { get; private set; }
            public OutPort Port { get; private set; }
            /// <summary>
            /// Has a public setter, unlike the other properties, because the node only exists after
            /// the factory raises NodeCreated.
            /// </summary>
            public INode Node { get; set; }

            public PortMenu2NodeCreationDescriptor(MemberInfo member, IGraphDocument doc, OutPort port)
            {
                this.Member = member;
                this.Doc = doc;
                this.Port = port;
            }
        }

        /// <summary>
        /// Registrieren des Plattform-Kerns.
        /// </summary>
        public static void RegisterGuiCore(GUICore guiCore)
        {
            core = guiCore;
        }


        /// <summary>
        /// Erzeugung eines ToolStipMenuItem.
        /// </summary>
        /// <param name="tag">Referenz.</param>
        /// <param name="text">Text des Item.</param>
        /// <param name="img">Bild / null.</param>
        /// <param name="eh">Event-Handler.</param>
        /// <returns>Fertig eingestelltes ToolStipMenuItem.</returns>
        private static ToolStripItem CreateTSB(object tag, string text, Image img, EventHandler eh)
        {
            // Same as the overload below, except the item's Checked state is left at its default.
            var b = new ToolStripMenuItem(text);

            if (img != null)
                b.Image = img;

            b.Tag = tag;
            b.Click += eh;

            return b;
        }


        /// <summary>
        /// Erzeugung eines ToolStipMenuItem.
        /// </summary>
        /// <param name="tag">Referenz.</param>
        /// <param name="text">Text des Item.</param>
        /// <param name="img">Bild / null.</param>
        /// <param name="eh">Event-Handler.</param>
        /// <param name="isChecked">Angehakt ...?</param>
        /// <returns>Fertig eingestelltes ToolStipMenuItem.</returns>
        private static ToolStripItem CreateTSB(object tag, string text, Image img, EventHandler eh, bool isChecked)
        {
            ToolStripMenuItem b = new ToolStripMenuItem(text);
 
            if (img != null)
                b.Image = img;
 
            b.Checked = isChecked;
         
            b.Tag = tag;
            b.Click += eh;
 
            return b;
        }

        /// <summary>
        /// Erzeugen eines ContextMenus für den Graphen.
        /// </summary>
        /// <param name="doc">Das aktuell aktive GraphDocument.</param>
        /// <returns></returns>
        public static ContextMenuStrip GenerateGraphMenu(IGraphDocument doc)
        {
            var cms = new ContextMenuStrip() { RenderMode = ToolStripRenderMode.System };

            // Extension commands for the graph come first, with a closing separator only if at
            // least one was added, so the Properties item always ends the menu.
            FillWithGuiExtensionItems(cms, doc.Graph, false, true);

            cms.Items.Add(CreateTSB(new Actions.DocWrapper(doc), Resources.Menu_Properties, Resources.img_Properties, Actions.GraphPropertiesHandler));

            return cms;
        }


        /// <summary>
        /// Erzeugen eines ContextMenus für eine Node.
        /// </summary>
        /// <param name="doc">Dokument welches Ziel ist.</param>
        /// <param name="node">Node.</param>
        /// <param name="secondary">Zusätzliche Nodes die gelöscht werden wenn die parametisierte Node gelöscht wird.</param>
        /// <returns></returns>
        public static ContextMenuStrip GenerateNodeMenu(IGraphDocument doc, INode node, IEnumerable<INode> secondary)
        {
            var cms = new ContextMenuStrip() { RenderMode = ToolStripRenderMode.System };
            // This one wrapper is shared by the help, moveable, delete and properties items; each
            // command item gets its own wrapper that also carries the command key.
            var nw = new Actions.NodeWrapper(doc, node, secondary);

            cms.Items.Add(CreateTSB(nw, Resources.NodeMenu_Help, Resources.img_Help, Actions.NodeHelpHandler));
            cms.Items.Add(new ToolStripSeparator());

            // The Commands submenu is only created when the node has commands. Each child shows
            // the dictionary value as its text and passes the key on through its wrapper.
            if (node.Commands.Count > 0)
            {
                ToolStripMenuItem tsmi = new ToolStripMenuItem();
                tsmi.Text = Resources.NodeMenu_Commands;

                foreach (var kv in node.Commands)
                {
                    var child = new ToolStripMenuItem();
                    child.Text = kv.Value;
                    child.Image = Resources.img_Command;
                    child.Tag = new Actions.NodeWrapper(doc, node, secondary, kv.Key);
                    child.Click += Actions.NodeCommandHandler;

                    tsmi.DropDownItems.Add(child);
                }

                cms.Items.Add(tsmi);
            }

            // The caption shows the action the click performs, so a node that is currently movable
            // offers the "off" text.
            cms.Items.Add(CreateTSB(nw, NodeVisualization.GetFrom(node).IsMovable ? Resources.NodeMenu_Moveable_off : Resources.NodeMenu_Moveable_on, null, Actions.NodeSwitchMoveableHandler));
            cms.Items.Add(CreateTSB(nw, Resources.NodeMenu_Delete, Resources.img_Delete, Actions.NodeDeleteHandler));

            cms.Items.Add(new ToolStripSeparator());

            FillWithGuiExtensionItems(cms, nw.Node, false, true);

            // The cast below assumes every extension returned for this type is a
            // ViewPortExtension. Each icon is scaled to 16x16, and the check mark mirrors the
            // viewport's current visibility.
            var viewports = node.GetExtensions(typeof(ViewPortExtension));

            if (viewports.Any())
            {
                var viewPortItem = new ToolStripMenuItem(Resources.NodeMenu_ViewPorts);

                foreach (var viewportext in viewports)
                {
                    var vpe = (ViewPortExtension)viewportext;
                    var vpitem = new ToolStripMenuItem(vpe.Caption, new Icon(vpe.Icon, new Size(16, 16)).ToBitmap(), Actions.NodeViewPortHandler);
                    vpitem.Tag = vpe;
                    vpitem.Checked = vpe.Visible;

                    viewPortItem.DropDownItems.Add(vpitem);
                }

                if (viewPortItem.DropDownItems.Count > 0)
                {
                    cms.Items.Add(viewPortItem);
                    cms.Items.Add(new ToolStripSeparator());
                }
            }

            cms.Items.Add(CreateTSB(nw, Resources.Menu_Properties, Resources.img_Properties, Actions.NodePropertiesHandler));

            return cms;
        }


        /// <summary>
        /// Erzeugen eines ContextMenus für einen Port.
        /// </summary>
        /// <param name="doc">Dokument welches Ziel ist.</param>
        /// <param name="p">Port</param>
        /// <returns></returns>
        public static ContextMenuStrip GeneratePortMenu(IGraphDocument doc, IPort p)
        {
            var cms = new ContextMenuStrip() { RenderMode = ToolStripRenderMode.System };
 
            cms.Items.Add(CreateTSB(new Actions.PortWrapper(doc, p), Resources.PortMenu_Disconnect, null, Actions.PortDisconnectHandler));
            cms.Items.Add(new ToolStripSeparator());

            // Called three times so that commands registered for IPort and commands registered for
            // the concrete InPort or OutPort type all appear. TContext is fixed at compile time,
            // hence the casts. For an OutPort, the result is IPort commands, a separator if any
            // were added, then OutPort commands and then Properties.
            FillWithGuiExtensionItems(cms, p, false, true);

            if (p is InPort)
                FillWithGuiExtensionItems(cms, p as InPort, false, false);

            if (p is OutPort)
                FillWithGuiExtensionItems(cms, p as OutPort, false, false);


            cms.Items.Add(CreateTSB(new Actions.PortWrapper(doc, p), Resources.Menu_Properties, Resources.img_Properties, Actions.PortPropertiesHandler));
 
            return cms;
        }


        public static ContextMenuStrip GeneratePortMenu2(IGraphDocument doc, OutPort p)
        {
            // If the port has no SupportedType, the menu is returned empty.
            var cms = new ContextMenuStrip() { RenderMode = ToolStripRenderMode.System };

            // check for assigned type
            Type t = p.SupportedType;

            // found type
            if (t != null)
            {
                // fill with events, if any
                FillMenuStrip(doc, p, cms, ClrTools.GetEvents(t));

                // fill with fields, if any
                FillMenuStrip(doc, p, cms, ClrTools.GetFields(t, false));

                // fill with properties, if any
                FillMenuStrip(doc, p, cms, ClrTools.GetProperties(t, false));

                // fill with methods, if any
                FillMenuStrip(doc, p, cms, ClrTools.GetMethods(t, false));
            }


            return cms;
        }


        /// <summary>
        /// Each call sorts only its own members by caption with string.CompareTo and appends them.
        /// As a result, events, fields, properties and methods form separate alphabetical runs in
        /// the order GeneratePortMenu2 passes them.
        /// </summary>
        private static void FillMenuStrip<T>(IGraphDocument doc, OutPort p, ToolStrip cms, IEnumerable<T> member) where T : MemberInfo
        {
            var items = new List<ToolStripMenuItem>();

            // process each member
            foreach (var me in member)
            {
                // make menu items from it
                var o_log = new ToolStripMenuItem(ClrTools.GetMemberCaption(me, false), objectsImageList.Images[ClrTools.ImageIndex(me)], PortMenu2Item_Click);
                o_log.Tag = new PortMenu2NodeCreationDescriptor(me,doc,p);
                // The drag starts on MouseDown rather than Click, because DoDragDrop has to begin
                // while the button is still held.
                o_log.MouseDown += new MouseEventHandler(PortMenu2Item_MouseDown);

                // add to list
                items.Add(o_log);
            }

            // sort them alphabetical
            items.Sort((ToolStripMenuItem mi1, ToolStripMenuItem mi2) => mi1.Text.CompareTo(mi2.Text));

            // add each item to the menu
            items.ForEach(mi => cms.Items.Add(mi));
        }


        private static void PortMenu2Item_Click(object sender, EventArgs e)
        {
        }

        private static void PortMenu2Item_MouseDown(object sender, MouseEventArgs e)
        {
            ToolStripMenuItem tsi = (ToolStripMenuItem)sender;
            var arg = (PortMenu2NodeCreationDescriptor)tsi.Tag;

            // A new factory is made on every press, so each one is a fresh key in creations.
            var fac = new ObjectMemberNodeFactory(arg.Member);

            // The entry and the NodeCreated subscription must exist before DoDragDrop. NodeCreated
            // looks the sender up in creations and fails with KeyNotFoundException if it is
            // missing.
            creations.Add(fac, arg);
            fac.NodeCreated += ObjectMemberNodeFactory_NodeCreated;

            // close the menu
            tsi.Owner.Hide();

            // dodragdrop from beginning... still not acting smooth
            arg.Doc.Editor.Control.DoDragDrop(DragAndDropHelper.StartDragAndDrop(fac), DragDropEffects.Move);
        }


        /// <summary>
        /// Einfügen der GuiExtension-Items in das bestehende ContextMenu.
        /// </summary>
        /// <param name="cms">Zu erweiterndes ContextMenu.</param>
        /// <param name="context">Referenz.</param>
        /// <param name="insertSeperatorBefore">Wenn true dann fügt er als erstes einen Separator ein und kann somit eigenständige items erzeugen.</param>
        /// <param name="insertSeperatorAfter">Wenn true dann fügt er als letztes einen Separator ein und kann somit den abschluss bilden</param>
        private static void FillWithGuiExtensionItems<TContext>(ContextMenuStrip cms, TContext context, bool insertSeperatorBefore, bool insertSeperatorAfter)
        {
            // Without a core or a command loader the menu is left unchanged, and no separators are
            // added either.
            if (core == null || core.CommandLoader == null)
                return;

            // Starts as true when no leading separator is wanted, so the check inside the loop
            // never adds one. With insertSeperatorBefore true, the separator goes in before the
            // first group that has an enabled command.
            bool firstSeperatorAdded = !insertSeperatorBefore;
            // The item count before this call. The trailing separator is only added if the count
            // grew, so an empty call adds none.
            int added = cms.Items.Count;

            var cl = core.CommandLoader;

            foreach (string group in cl.GetContextCommandGroups<TContext>())
            {
                List<ToolStripMenuItem> tmp = new List<ToolStripMenuItem>();

                foreach (var cmd in cl.GetContextCommands<TContext>(group))
                {
                    // AppCore and Context are assigned before Enabled, Caption and Icon are read,
                    // so each command is judged against the current context. The click lambda
                    // captures this instance, so each item runs its own command.
                    var icmd = cmd;
                    icmd.AppCore = core;
                    icmd.Context = context;

                    if (icmd.Enabled)
                    {
                        var mi = new ToolStripMenuItem(icmd.Caption);

                        if (icmd.Icon != null)
                            mi.Image = icmd.GetIconImage(16);

                        mi.Click += (o, e) => icmd.Execute();
                        mi.ToolTipText = icmd.Description;

                        tmp.Add(mi);
                    }

                }

                if (tmp.Count > 0 && !firstSeperatorAdded)
                {
                    firstSeperatorAdded = true;
                    cms.Items.Add(new ToolStripSeparator());
                }

                // Commands without a group go directly into the menu. A named group becomes a
                // submenu titled with the group name and is added even when it has no enabled
                // commands.
                if (group == null)
                {
                    cms.Items.AddRange(tmp.ToArray());
                }
                else
                {
                    ToolStripMenuItem mi = new ToolStripMenuItem(group);
                    mi.DropDownItems.AddRange(tmp.ToArray());

                    cms.Items.Add(mi);
                }


            }

            if (insertSeperatorAfter && cms.Items.Count > added)
                cms.Items.Add(new ToolStripSeparator());
        }


        /// <summary>
        /// Finds the descriptor recorded when the drag started and stores the created node in it.
        /// It also subscribes Graph_NodeAdded to the document graph's ChildAdded event.
        /// </summary>
        static void ObjectMemberNodeFactory_NodeCreated(object sender, ObjectMemberNodeFactory.FactoryEventArgs e)
        {
            var s = (ObjectMemberNodeFactory)sender;
            var d = creations[s];

            d.Doc.Graph.ChildAdded += new EventHandler<SoltaNor.Model.ChildEventArgs<IGraph, INode>>(Graph_NodeAdded);

            d.Node = e.Node;
        }


        /// <summary>
        /// Erzeugen eines ContextMenus für einen Pin.
        /// </summary>
        /// <param name="doc">Dokument welches Ziel ist.</param>
        /// <param name="pin">Pin</param>
        /// <returns></returns>
        public static ContextMenuStrip GeneratePinMenu(IGraphDocument doc, Pin pin)
        {
            // Offers binding only to modes the pin is not already in. For example, a pin in INPORT
            // mode gets "bind to out port" and "unbind", and a pin in ABSOLUTE mode gets both bind
            // items but no unbind. The separator and the Delete item are always added.
            var cms = new ContextMenuStrip() { RenderMode = ToolStripRenderMode.System };

            if (pin.PositionMode != PinPositionMode.INPORT)
                cms.Items.Add(CreateTSB(new Actions.PinWrapper(doc, pin), Resources.PinMenu_BindToInPort, null, Actions.PinBindToInPortHandler));

            if (pin.PositionMode != PinPositionMode.OUTPORT)
                cms.Items.Add(CreateTSB(new Actions.PinWrapper(doc, pin), Resources.PinMenu_BindToOutPort, null, Actions.PinBindToOutPortHandler));

            if (pin.PositionMode != PinPositionMode.ABSOLUTE)
                cms.Items.Add(CreateTSB(new Actions.PinWrapper(doc, pin), Resources.PinMenu_Unbind, null, Actions.PinUnbindHandler));

            cms.Items.Add(new ToolStripSeparator());
            cms.Items.Add(CreateTSB(new Actions.PinWrapper(doc, pin), Resources.PinMenu_Delete, Resources.img_Delete, Actions.PinDeleteHandler));

            return cms;
        }
    }
}
