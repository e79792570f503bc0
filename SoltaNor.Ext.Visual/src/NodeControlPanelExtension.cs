using System;
using System.Windows.Forms;
using SoltaNor.Core;
using SoltaNor.Model;
using SoltaNor.Persistence;

namespace SoltaNor.Ext.Visual
{
    /// <summary>
    /// Node extension holding the control that the editor shows in its control panel view while
    /// the node is selected. Show and Hide tell the node when its control is put up or taken down.
    /// </summary>
    public class NodeControlPanelExtension : IExtension<INode>
    {
        private Control control;

        /// <summary>
        /// Occurs when the control has been put into the control panel.
        /// </summary>
        public event EventHandler Show;

        /// <summary>
        /// Occurs when the control has been taken out of the control panel.
        /// </summary>
        public event EventHandler Hide;

        /// <summary>
        /// Gets or sets the control to show in the control panel.
        /// </summary>
        public Control Control
        {
            get { return control; }
            set { control = value; }
        }

        public void OnShow()
        {
            if (Show != null)
                Show(this, EventArgs.Empty);
        }

        public void OnHide()
        {
            if (Hide != null)
                Hide(this, EventArgs.Empty);
        }

        #region IExtension<INode> Members

        public string Id
        {
            get { return "DNVisual:NodeControlPanel"; }
        }

        public void AfterAttaching(INode g)
        {
        }

        public void AfterDetaching(INode o)
        {
        }

        public void AfterRestoring()
        {
        }

        /// <summary>
        /// The panel is built by the node at run time, so nothing is stored.
        /// </summary>
        public bool IsUsingStorage
        {
            get { return false; }
        }

        #endregion

        #region IStorable Members

        public void OnStore(IPropertyWriter pw)
        {
        }

        public void OnRestore(IPropertyReader pr)
        {
        }

        #endregion
    }
}
