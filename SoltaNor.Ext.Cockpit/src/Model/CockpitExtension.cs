/*
 * Base class for a cockpit control that extends a node. It holds named cockpit properties: a name
 * and a sort index, and subclasses can add more by overriding GetProperties. That one enumeration
 * drives creating in-ports on attach, disposing them on detach, storing and restoring. Changing
 * the name resizes the node's visual when the visual extensions are loaded. The control id is
 * built on first demand from the runtime, graph and node ids, then cached.
 */
using SoltaNor.Persistence;
using System;
using System.Collections.Generic;
using SoltaNor.Model;
using SoltaNor.Core;
using System.ComponentModel;
using SoltaNor.Ext.Visual;
using SoltaNor.Ext.Cockpit.Properties;

namespace SoltaNor.Ext.Cockpit.Model
{
    public abstract class CockpitExtension : IExtension<INode>, IStorable, INotifyPropertyChanged
    {
        /// <summary>
        /// The same string is returned by Id; ExtensionName is an alias for it.
        /// </summary>
        public const string EXT_ID = "DNExtension:CockpitControl";
        public const string ExtensionName = EXT_ID;

        /// <summary>
        /// Named cockpit properties of extension.
        /// </summary>
        #region Cockpit properties

        private static readonly CockpitProperty<string> nameProperty = new CockpitProperty<string>("name", Resources.CockpitExtension_DefaultName, new CockpitPropertyReader<string>(CockpitPersistence.ReadString), new CockpitPropertyWriter<string>(CockpitPersistence.WriteString), CockpitPropertyGroup.Controller);
        /// <summary>
        /// Each extension gets its own instance over the shared static descriptor; the default
        /// comes from resources and CockpitPersistence does the string reading and writing.
        /// </summary>
        public readonly CockpitPropertyInstance<string> Name = new CockpitPropertyInstance<string>(nameProperty);

        /// <summary>
        /// The sort index defaults to 0 and is placed in the View group, unlike Name's Controller
        /// group.
        /// </summary>
        private static readonly CockpitProperty<int> sortIndexProperty = new CockpitProperty<int>("sortIndex", 0, new CockpitPropertyReader<int>(CockpitPersistence.ReadInt32), new CockpitPropertyWriter<int>(CockpitPersistence.WriteInt32), CockpitPropertyGroup.View);
        public readonly CockpitPropertyInstance<int> SortIndex = new CockpitPropertyInstance<int>(sortIndexProperty);

        #endregion

        protected CockpitExtension()
        {
            // Subscribed here so that every later name change resizes the node.
            Name.ValueChanged += NameValueChangedHandler;
            Views = new Dictionary<string, ICockpitControlView>();
        }

        public CockpitNode Node { get; private set; }
        private string cockpitControlId = null;

        /// <summary>
        /// Indicates that this extension is supports a storage for persistence.
        /// </summary>
        public bool IsUsingStorage { get { return true; } }

        /// <summary>
        /// Overrides should still yield these two, or Name and SortIndex lose their in-ports and
        /// are no longer stored or restored.
        /// </summary>
        public virtual IEnumerable<ICockpitPropertyInstance> GetProperties()
        {
            yield return Name;
            yield return SortIndex;
        }

        private void CreateInPorts(CockpitNode cockpitNode)
        {
            foreach (ICockpitPropertyInstance property in GetProperties())
                property.CreateInPort(cockpitNode);
        }

        private void DisposeInPorts()
        {
            foreach (ICockpitPropertyInstance property in GetProperties())
                property.DisposeInPort();
        }

        /// <summary>
        /// Update width of node.
        /// </summary>
        private void NameValueChangedHandler(object sender, EventArgs e)
        {
            // Returns early unless the node is attached and both the node and its parent graph
            // have visual extensions; the cast below relies on the first check.
            if (Node == null || !Node.IsExtensionLoaded("DNVisual:VisualNode") || Node.Parent == null || !Node.Parent.IsExtensionLoaded("DNVisual:VisualGraph"))
                return;

            NodeVisualization visual = (NodeVisualization)Node.GetExtension("DNVisual:VisualNode");

            float titleWidth = NodeVisualization.MeasureString(Name.Value, visual.GraphVisualization.PaintProperties.GetFont(ThemeFont.NodeTitle)).Width;
            // For a title 100 wide the width is 20 + 104 = 124; an empty title gives just 20.
            visual.ClientWidth = 20f + (titleWidth > 0 ? titleWidth + 4f : 0);

            // The ports are arranged after the width changes and before the repaint, so they
            // follow the new size.
            visual.ArrangePorts();
            visual.RepaintNode();
        }

        public virtual void AfterAttaching(INode o)
        {
            // If the node is not a CockpitNode, Node stays null, so no ports are made and
            // detaching skips disposal.
            Node = o as CockpitNode;
            if (Node != null)
                CreateInPorts(Node);
        }

        public virtual void AfterDetaching(INode o)
        {
            if (Node != null)
                DisposeInPorts();
            Node = null;
        }

        public virtual void AfterRestoring() { }

        public virtual void OnStore(IPropertyWriter pw)
        {
            foreach (ICockpitPropertyInstance property in GetProperties())
                property.OnStore(pw);
        }

        public virtual void OnRestore(IPropertyReader pr)
        {
            // The properties are read in the same order OnStore writes them, since both walk
            // GetProperties.
            IEnumerable<ICockpitPropertyInstance> properties = GetProperties();

            foreach (ICockpitPropertyInstance property in properties)
                property.OnRestore(pr);
        }

        /// <summary>
        /// Raise event <see cref="PropertyChanged"/>.
        /// </summary>
        protected virtual void OnPropertyChanged(string propName)
        {
            // The null check covers the case where there are no subscribers.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        public IDictionary<string, ICockpitControlView> Views { get; private set; }

        public string CockpitControlId
        {
            get
            {
                // Returns null until node, graph and runtime are all set, and tries again on the
                // next call. Runtime "r1", graph "g2" and node "n3" give "cc_r1_g2_n3", which is
                // then kept.
                if (cockpitControlId == null && Node != null && Node.Graph != null && Node.Graph.Runtime != null)
                    cockpitControlId = string.Format("cc_{0}_{1}_{2}", Node.Graph.Runtime.Id, Node.Graph.Id, Node.Id);
                return cockpitControlId;
            }
        }

        /// <summary>
        /// Raises <see cref="INotifyPropertyChanged.PropertyChanged"/> event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Unique identifer.
        /// </summary>
        public string Id { get { return EXT_ID; } }
    }
}
