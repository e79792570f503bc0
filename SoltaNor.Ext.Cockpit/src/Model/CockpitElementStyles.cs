/*
 * Enumerations used by cockpit properties: how a numeric input is shown, and whether a file dialog
 * opens or saves.
 */
using System.Drawing.Design;
using System.Windows.Forms;

using SoltaNor.Persistence;
using SoltaNor.Core;

namespace SoltaNor.Ext.Cockpit.Model {
    public enum NumericStyle { Textbox, Slider };

    public enum FileBrowseType { Open, Save };
}
