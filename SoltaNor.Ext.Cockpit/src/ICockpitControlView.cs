/*
 * Exposes the identifier of a cockpit view and the cockpit extension it belongs to.
 */
using System.Windows.Forms;

using SoltaNor.Ext.Cockpit.Model;

namespace SoltaNor.Ext.Cockpit {
    public interface ICockpitControlView {

        string CockpitId { get; }
        CockpitExtension Extension { get; }
    }
}
