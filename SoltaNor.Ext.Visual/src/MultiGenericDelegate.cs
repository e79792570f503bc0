namespace SoltaNor.Ext.Visual {
  /// <summary>
  /// A multi-generic delegate-method taking any number of parameters of the generic type.
  /// </summary>
  /// <typeparam name="T">Indicates the generic type. (Read-Only)</typeparam>
  /// <param name="values">Represents the internal list of all possible parameters. (Read-Only)</param>
  public delegate void MultiGenericDelegate<T>(params T[] values);
}
