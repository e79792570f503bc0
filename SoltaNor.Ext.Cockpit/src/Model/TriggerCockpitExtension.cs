/*
 * Input extension for ControlTrigger values that adds nothing to its typed base class.
 */
using System.Windows.Forms;

using SoltaNor;
using SoltaNor.Core;
using SoltaNor.Persistence;

namespace SoltaNor.Ext.Cockpit.Model {
    public class TriggerCockpitExtension : TypedCockpitInputExtension<ControlTrigger> {

    }
}
