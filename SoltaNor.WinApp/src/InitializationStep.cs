namespace SoltaNor.WinApp
{
    /// <summary>
    /// Mögliche Initialisierungsschritte
    /// </summary>
    internal delegate void InitializationStep();
}
