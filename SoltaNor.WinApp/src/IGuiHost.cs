using System.Windows.Forms;
namespace SoltaNor.WinApp
{
    /// <summary>
    /// Schnittstelle die GUI's implementieren müssen.
    /// </summary>
    public interface IGuiHost: IWin32Window
    {
        /// <summary>
        /// Docking window managing framework
        /// </summary>
        WeifenLuo.WinFormsUI.Docking.DockPanel DockPanel { get; }
    }
}
