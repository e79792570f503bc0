namespace SoltaNor.Test
{
    /// <summary>
    /// Severity of a test bench message; TestForm shows the three kinds in this order.
    /// </summary>
    public enum TestEventTyp
    {
        Info,
        Warning,
        Error
    }
}
