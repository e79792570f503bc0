namespace SoltaNor.Ext.Shell
{
    /// <summary>
    /// Marks this assembly, whose providers and runspace configuration the application core
    /// shell loads (<c>GraphicalShell.StartShell(typeof(DNShell).Assembly)</c>).
    /// </summary>
    public static class DNShell
    {
    }
}
