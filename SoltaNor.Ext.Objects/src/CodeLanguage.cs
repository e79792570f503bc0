namespace SoltaNor.Ext.Objects
{
  /// <summary>
  /// A code language that can be translated into usage code.
  /// </summary>
  public enum CodeLanguage
  {
    /// <summary>
    /// For instances running the C# .NET language.
    /// </summary>
    CSharp,

    /// <summary>
    /// For instances running the Visual Basic .NET language.
    /// </summary>
    VBNet,

    /// <summary>
    /// For instances running the JScript .NET language.
    /// </summary>
    JScript,

    /// <summary>
    /// For instances running the F# language.
    /// </summary>
    FSharp,

    /// <summary>
    /// For instances running another language.
    /// </summary>
    Unknown
  }
}
