namespace SoltaNor.WinApp.Views
{
    /// <summary>
    /// possible positions for a application window
    /// </summary>
    public enum ViewPosition
    {
        Document,
        Top,
        TopAutoHide,
        Right,
        RightAutoHide,
        Bottom,
        BottomAutoHide,
        Left,
        LeftAutoHide,
        Floating,
        Hidden,
        Unknown
    }
}
