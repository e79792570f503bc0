/*
 * Base for cockpit views that display values: ShowValue is the hook subclasses override to render
 * a value, and by default it does nothing.
 */
using System;
using System.Windows.Forms;
using SoltaNor.Ext.Cockpit.Model;
using SoltaNor.Ext.Shell;
using SoltaNor.Ext.Cockpit;
using SoltaNor.Core;

namespace SoltaNor.WinApp.Cockpit
{
    /// <summary>
    /// Baseclass for output control
    /// </summary>
    public partial class BaseCockpitOutputControl : BaseCockpitControl
    {
        public BaseCockpitOutputControl()
        {
            InitializeComponent();
        }

        public virtual void ShowValue(Object value)
        { }
    }
}
