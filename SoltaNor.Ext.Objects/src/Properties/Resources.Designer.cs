namespace SoltaNor.Ext.Objects.Properties {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SoltaNor.Ext.Objects.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The selected method is not valid for this node..
        /// </summary>
        internal static string AbstractMethodBase_InvalidMethodSelected {
            get {
                return ResourceManager.GetString("AbstractMethodBase_InvalidMethodSelected", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The invocation of the method failed..
        /// </summary>
        internal static string AbstractMethodBase_MethodInvocationFailed {
            get {
                return ResourceManager.GetString("AbstractMethodBase_MethodInvocationFailed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Trying to call the method..
        /// </summary>
        internal static string AbstractMethodBase_TryToCallMethod {
            get {
                return ResourceManager.GetString("AbstractMethodBase_TryToCallMethod", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Execute.
        /// </summary>
        internal static string AbstractWrapper_CMD_Execute {
            get {
                return ResourceManager.GetString("AbstractWrapper_CMD_Execute", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Call method.
        /// </summary>
        internal static string CallMethod {
            get {
                return ResourceManager.GetString("CallMethod", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Call static method.
        /// </summary>
        internal static string CallStaticMethod {
            get {
                return ResourceManager.GetString("CallStaticMethod", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The constructor is not public..
        /// </summary>
        internal static string ClrTools_CheckConstructor_ConstructorIsNotPublic {
            get {
                return ResourceManager.GetString("ClrTools_CheckConstructor_ConstructorIsNotPublic", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The event is not static..
        /// </summary>
        internal static string ClrTools_CheckEvent_EventIsNotStatic {
            get {
                return ResourceManager.GetString("ClrTools_CheckEvent_EventIsNotStatic", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The event is static..
        /// </summary>
        internal static string ClrTools_CheckEvent_EventIsStatic {
            get {
                return ResourceManager.GetString("ClrTools_CheckEvent_EventIsStatic", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The field is not public..
        /// </summary>
        internal static string ClrTools_CheckField_FieldIsNotPublic {
            get {
                return ResourceManager.GetString("ClrTools_CheckField_FieldIsNotPublic", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The field is not static..
        /// </summary>
        internal static string ClrTools_CheckField_FieldIsNotStatic {
            get {
                return ResourceManager.GetString("ClrTools_CheckField_FieldIsNotStatic", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The field is read-only..
        /// </summary>
        internal static string ClrTools_CheckField_FieldIsReadonly {
            get {
                return ResourceManager.GetString("ClrTools_CheckField_FieldIsReadonly", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The field is static..
        /// </summary>
        internal static string ClrTools_CheckField_FieldIsStatic {
            get {
                return ResourceManager.GetString("ClrTools_CheckField_FieldIsStatic", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The method is a property accessor or an event binder..
        /// </summary>
        internal static string ClrTools_CheckMethod_MethodIsAccessorOrEventBinder {
            get {
                return ResourceManager.GetString("ClrTools_CheckMethod_MethodIsAccessorOrEventBinder", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The method is a generic method definition..
        /// </summary>
        internal static string ClrTools_CheckMethod_MethodIsGenericMethodDefinition {
            get {
                return ResourceManager.GetString("ClrTools_CheckMethod_MethodIsGenericMethodDefinition", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The method is not public..
        /// </summary>
        internal static string ClrTools_CheckMethod_MethodIsNotPublic {
            get {
                return ResourceManager.GetString("ClrTools_CheckMethod_MethodIsNotPublic", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The method is not static..
        /// </summary>
        internal static string ClrTools_CheckMethod_MethodIsNotStatic {
            get {
                return ResourceManager.GetString("ClrTools_CheckMethod_MethodIsNotStatic", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The method is static..
        /// </summary>
        internal static string ClrTools_CheckMethod_MethodIsStatic {
            get {
                return ResourceManager.GetString("ClrTools_CheckMethod_MethodIsStatic", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The property has no getter..
        /// </summary>
        internal static string ClrTools_CheckPropertyGet_PropertyHasNoGetter {
            get {
                return ResourceManager.GetString("ClrTools_CheckPropertyGet_PropertyHasNoGetter", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The property has no public getter..
        /// </summary>
        internal static string ClrTools_CheckPropertyGet_PropertyHasNoPublicGetter {
            get {
                return ResourceManager.GetString("ClrTools_CheckPropertyGet_PropertyHasNoPublicGetter", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The property is not readable..
        /// </summary>
        internal static string ClrTools_CheckPropertyGet_PropertyNotReadable {
            get {
                return ResourceManager.GetString("ClrTools_CheckPropertyGet_PropertyNotReadable", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The property has no public setter..
        /// </summary>
        internal static string ClrTools_CheckPropertySet_PropertyHasNoPublicSetter {
            get {
                return ResourceManager.GetString("ClrTools_CheckPropertySet_PropertyHasNoPublicSetter", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The property has no setter..
        /// </summary>
        internal static string ClrTools_CheckPropertySet_PropertyHasNoSetter {
            get {
                return ResourceManager.GetString("ClrTools_CheckPropertySet_PropertyHasNoSetter", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The property is not writable..
        /// </summary>
        internal static string ClrTools_CheckPropertySet_PropertyIsNotWritable {
            get {
                return ResourceManager.GetString("ClrTools_CheckPropertySet_PropertyIsNotWritable", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The property is not static..
        /// </summary>
        internal static string ClrTools_CheckProperty_PropertyIsNotStatic {
            get {
                return ResourceManager.GetString("ClrTools_CheckProperty_PropertyIsNotStatic", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The property is static..
        /// </summary>
        internal static string ClrTools_CheckProperty_PropertyIsStatic {
            get {
                return ResourceManager.GetString("ClrTools_CheckProperty_PropertyIsStatic", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The type is nested..
        /// </summary>
        internal static string ClrTools_CheckType_TypeIsNested {
            get {
                return ResourceManager.GetString("ClrTools_CheckType_TypeIsNested", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The type is not public..
        /// </summary>
        internal static string ClrTools_CheckType_TypeIsNotPublic {
            get {
                return ResourceManager.GetString("ClrTools_CheckType_TypeIsNotPublic", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to (global).
        /// </summary>
        internal static string ClrTools_DefaultNamespace {
            get {
                return ResourceManager.GetString("ClrTools_DefaultNamespace", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The constructor description is not valid..
        /// </summary>
        internal static string ClrTools_FindConstructor_InvalidConstructorDescription {
            get {
                return ResourceManager.GetString("ClrTools_FindConstructor_InvalidConstructorDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The event was not found..
        /// </summary>
        internal static string ClrTools_FindEvent_EventNotFound {
            get {
                return ResourceManager.GetString("ClrTools_FindEvent_EventNotFound", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The event description is not valid..
        /// </summary>
        internal static string ClrTools_FindEvent_InvalidEventDescription {
            get {
                return ResourceManager.GetString("ClrTools_FindEvent_InvalidEventDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The type of the event was not found..
        /// </summary>
        internal static string ClrTools_FindEvent_TypeNotFound {
            get {
                return ResourceManager.GetString("ClrTools_FindEvent_TypeNotFound", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The field description is not valid..
        /// </summary>
        internal static string ClrTools_FindField_InvalidFieldDescription {
            get {
                return ResourceManager.GetString("ClrTools_FindField_InvalidFieldDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The method description is not valid..
        /// </summary>
        internal static string ClrTools_FindMethod_InvalidMethodDescription {
            get {
                return ResourceManager.GetString("ClrTools_FindMethod_InvalidMethodDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The property description is not valid..
        /// </summary>
        internal static string ClrTools_FindProperty_InvalidPropertyDescription {
            get {
                return ResourceManager.GetString("ClrTools_FindProperty_InvalidPropertyDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Not all types of the assembly {0} could be loaded..
        /// </summary>
        internal static string ClrTools_GetTypes_TypeLoadException {
            get {
                return ResourceManager.GetString("ClrTools_GetTypes_TypeLoadException", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap Collapsed {
            get {
                object obj = ResourceManager.GetObject("Collapsed", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Constructor.
        /// </summary>
        internal static string Constructor {
            get {
                return ResourceManager.GetString("Constructor", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap Expanded {
            get {
                object obj = ResourceManager.GetObject("Expanded", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap Filter {
            get {
                object obj = ResourceManager.GetObject("Filter", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Get property.
        /// </summary>
        internal static string GetProperty {
            get {
                return ResourceManager.GetString("GetProperty", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Get static property.
        /// </summary>
        internal static string GetStaticProperty {
            get {
                return ResourceManager.GetString("GetStaticProperty", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap Group {
            get {
                object obj = ResourceManager.GetObject("Group", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Error while firing the MethodSelected event..
        /// </summary>
        internal static string MethodSelector_ErrorWhileFiringMethodSelectedEvent {
            get {
                return ResourceManager.GetString("MethodSelector_ErrorWhileFiringMethodSelectedEvent", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to A constructor was given instead of a method..
        /// </summary>
        internal static string NCode_CheckMethodBase_ConstructorInsteadOfMethod {
            get {
                return ResourceManager.GetString("NCode_CheckMethodBase_ConstructorInsteadOfMethod", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Compiler error.
        /// </summary>
        internal static string NCode_Update_CompilerError {
            get {
                return ResourceManager.GetString("NCode_Update_CompilerError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No node type is registered for this kind of member..
        /// </summary>
        internal static string ObjectMemberNodeFactory_CreateNode_NoNodeTypeRegisteredForMemberType {
            get {
                return ResourceManager.GetString("ObjectMemberNodeFactory_CreateNode_NoNodeTypeRegisteredForMemberType", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap Pull {
            get {
                object obj = ResourceManager.GetObject("Pull", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap Push {
            get {
                object obj = ResourceManager.GetObject("Push", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Read field.
        /// </summary>
        internal static string ReadField {
            get {
                return ResourceManager.GetString("ReadField", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Read static field.
        /// </summary>
        internal static string ReadStaticField {
            get {
                return ResourceManager.GetString("ReadStaticField", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Receive event.
        /// </summary>
        internal static string ReceiveEvent {
            get {
                return ResourceManager.GetString("ReceiveEvent", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Receive static event.
        /// </summary>
        internal static string ReceiveStaticEvent {
            get {
                return ResourceManager.GetString("ReceiveStaticEvent", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap Search {
            get {
                object obj = ResourceManager.GetObject("Search", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Set property.
        /// </summary>
        internal static string SetProperty {
            get {
                return ResourceManager.GetString("SetProperty", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Set static property.
        /// </summary>
        internal static string SetStaticProperty {
            get {
                return ResourceManager.GetString("SetStaticProperty", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap Sort {
            get {
                object obj = ResourceManager.GetObject("Sort", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap VSObject_Assembly {
            get {
                object obj = ResourceManager.GetObject("VSObject_Assembly", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap VSObject_Class {
            get {
                object obj = ResourceManager.GetObject("VSObject_Class", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap VSObject_Constant {
            get {
                object obj = ResourceManager.GetObject("VSObject_Constant", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap VSObject_Constructor {
            get {
                object obj = ResourceManager.GetObject("VSObject_Constructor", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap VSObject_Delegate {
            get {
                object obj = ResourceManager.GetObject("VSObject_Delegate", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap VSObject_Enum {
            get {
                object obj = ResourceManager.GetObject("VSObject_Enum", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap VSObject_EnumItem {
            get {
                object obj = ResourceManager.GetObject("VSObject_EnumItem", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap VSObject_Event {
            get {
                object obj = ResourceManager.GetObject("VSObject_Event", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap VSObject_Event_Static {
            get {
                object obj = ResourceManager.GetObject("VSObject_Event_Static", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap VSObject_Exception {
            get {
                object obj = ResourceManager.GetObject("VSObject_Exception", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap VSObject_Field {
            get {
                object obj = ResourceManager.GetObject("VSObject_Field", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap VSObject_Field_Static {
            get {
                object obj = ResourceManager.GetObject("VSObject_Field_Static", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap VSObject_Interface {
            get {
                object obj = ResourceManager.GetObject("VSObject_Interface", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap VSObject_Library {
            get {
                object obj = ResourceManager.GetObject("VSObject_Library", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap VSObject_Method {
            get {
                object obj = ResourceManager.GetObject("VSObject_Method", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap VSObject_MethodOverload {
            get {
                object obj = ResourceManager.GetObject("VSObject_MethodOverload", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap VSObject_Method_Static {
            get {
                object obj = ResourceManager.GetObject("VSObject_Method_Static", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap VSObject_Module {
            get {
                object obj = ResourceManager.GetObject("VSObject_Module", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap VSObject_Namespace {
            get {
                object obj = ResourceManager.GetObject("VSObject_Namespace", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap VSObject_Object {
            get {
                object obj = ResourceManager.GetObject("VSObject_Object", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap VSObject_Properties {
            get {
                object obj = ResourceManager.GetObject("VSObject_Properties", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap VSObject_Properties_Readonly {
            get {
                object obj = ResourceManager.GetObject("VSObject_Properties_Readonly", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap VSObject_Properties_Readonly_Static {
            get {
                object obj = ResourceManager.GetObject("VSObject_Properties_Readonly_Static", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap VSObject_Properties_Static {
            get {
                object obj = ResourceManager.GetObject("VSObject_Properties_Static", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap VSObject_Structure {
            get {
                object obj = ResourceManager.GetObject("VSObject_Structure", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap VSObject_Template {
            get {
                object obj = ResourceManager.GetObject("VSObject_Template", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap VSObject_TypeDef {
            get {
                object obj = ResourceManager.GetObject("VSObject_TypeDef", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap VSObject_Union {
            get {
                object obj = ResourceManager.GetObject("VSObject_Union", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap VSObject_ValueType {
            get {
                object obj = ResourceManager.GetObject("VSObject_ValueType", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The Windows Forms synchronization context shuts down..
        /// </summary>
        internal static string WindowsFormsSyncContext_Shutdown {
            get {
                return ResourceManager.GetString("WindowsFormsSyncContext_Shutdown", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Signalling the WPF thread to end..
        /// </summary>
        internal static string WpfSyncContext_SignallingWpfThreadToEnd {
            get {
                return ResourceManager.GetString("WpfSyncContext_SignallingWpfThreadToEnd", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The WPF thread crashed..
        /// </summary>
        internal static string WpfSyncContext_WpfThreadCrashed {
            get {
                return ResourceManager.GetString("WpfSyncContext_WpfThreadCrashed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The WPF thread ended..
        /// </summary>
        internal static string WpfSyncContext_WpfThreadEnded {
            get {
                return ResourceManager.GetString("WpfSyncContext_WpfThreadEnded", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The WPF thread started..
        /// </summary>
        internal static string WpfSyncContext_WpfThreadStarted {
            get {
                return ResourceManager.GetString("WpfSyncContext_WpfThreadStarted", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Write field.
        /// </summary>
        internal static string WriteField {
            get {
                return ResourceManager.GetString("WriteField", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Write static field.
        /// </summary>
        internal static string WriteStaticField {
            get {
                return ResourceManager.GetString("WriteStaticField", resourceCulture);
            }
        }
    }
}
