
/*
 * Enumerations of operations on a type and of the ways code can interact with an instance or with
 * static members, each interaction described by its DnDoc attribute.
 */
namespace SoltaNor.Ext.Objects
{
  public enum TypeOperations
  {
    Instance,
    Cast
  }

  /// <summary>
  /// The instance interactions come first and the static ones follow from StaticFieldRead on; the
  /// instance list alone has Constructor.
  /// </summary>
  public enum Interactions
  {
    [DnDoc("Constructor of an instance.")]
    Constructor,

    [DnDoc("Reading of a field of an instance.")]
    FieldRead,

    [DnDoc("Writing of a field of an instance.")]
    FieldWrite,

    [DnDoc("Reading of a property of an instance.")]
    PropertyGet,

    [DnDoc("Writing of a property of an instance.")]
    PropertySet,

    [DnDoc("Calling a method of an instance.")]
    MethodCall,

    [DnDoc("Hooking to an event of an instance.")]
    Event,

    [DnDoc("Reading a static field.")]
    StaticFieldRead,

    [DnDoc("Writing a static field.")]
    StaticFieldWrite,

    [DnDoc("Reading a static property.")]
    StaticPropertyGet,

    [DnDoc("Writing a static property.")]
    StaticPropertySet,

    [DnDoc("Calling a static method.")]
    StaticMethodCall,

    [DnDoc("Hooking to a static event.")]
    StaticEvent
  }
}
