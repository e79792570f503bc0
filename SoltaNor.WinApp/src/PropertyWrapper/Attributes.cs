using System.Windows.Forms;
namespace SoltaNor.WinApp.PropertyWrapper
{
    #region enum DNCategoryTyp

    /// <summary>
    /// Vorgegebene Kategorien
    /// </summary>
    internal enum DNCategoryTyp
    {
        Default=0,
        Info=1,
        Configuration=2,
        InPort=3,
        OutPort=4,
        SuperPort=5,
        Fonts=6,
        Colors=7,
        Dimensions=8,
        Others=9,
        Global=10,
        User=11,
        Security=12,
        Interface=13,
    }

    #endregion

    /// <summary>
    /// Wrap objects by subclassing this interface can control it's presentation in the GUI
    /// </summary>
    internal interface ICustomUIProvider
    {
        /// <summary>
        /// The UI that should be shown instead of the normal value editor/display
        /// </summary>
        /// <param name="core"></param>
        /// <returns></returns>
        Control GetControl(GUICore core);
    }
}
