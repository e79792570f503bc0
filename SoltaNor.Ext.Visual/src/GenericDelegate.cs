namespace SoltaNor.Ext.Visual {
  /// <summary>
  /// A general type which simulates a template compatible with all classes (valid in .NET framework) and object (C# basic type).
  /// Use this method wherever <code>delegate</code> isn't enough (for custom overwiting methods).
  /// As T can be simple datatype like, string, int, bool ... also complex types as self-defined classes (custom implementations).
  /// T can replace a explicit named class (e.g. void Foo(string v).
  /// </summary>
  /// <typeparam name="T">Indicates the generic type. (Read-Only)</typeparam>
  /// <param name="v">Represents the internal parameter. (Read-Only)</param>
  public delegate void GenericDelegate<T>(T v);
}
