using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Text;
using System.Windows.Threading;
using System.Windows.Forms;
using SoltaNor.Core;
using SoltaNor.Ext.Objects.Properties;

namespace SoltaNor.Ext.Objects
{
	/// <summary>
	/// Provides CLR manipulation helper methods.
	/// </summary>
	public static class ClrTools
	{

		#region [VSObjectExplorer] Initialization

		const string C_CONSTRUCTOR = "Constructor";
		const string C_FIELD = "Field";
		const string C_METHOD = "Method";
		const string C_PROPERTY = "Property";
		const string C_EVENT = "Event";

		#endregion

		#region [VSObjectExplorer] Bitmap icons

		private static readonly Dictionary<string, Bitmap> icons = new Dictionary<string, Bitmap>();

		/// <summary>
		/// The order of these Add calls fixes each icon's index in CreateInteractionSymbolList. For
		/// example "Assembly" is 0, "Class" is 1, "Interface" is 9 and "Constructor" is 27. Keys
		/// must be unique, because a duplicate makes Dictionary.Add throw and the type initializer
		/// then fails.
		/// </summary>
		static ClrTools()
		{
			icons.Add("Assembly", Properties.Resources.VSObject_Assembly);
			icons.Add("Class", Properties.Resources.VSObject_Class);
			icons.Add("Constant", Properties.Resources.VSObject_Constant);
			icons.Add("Delegate", Properties.Resources.VSObject_Delegate);
			icons.Add("Enum", Properties.Resources.VSObject_Enum);
			icons.Add("EnumItem", Properties.Resources.VSObject_EnumItem);
			icons.Add(C_EVENT, Properties.Resources.VSObject_Event);
			icons.Add("Exception", Properties.Resources.VSObject_Exception);
			icons.Add(C_FIELD, Properties.Resources.VSObject_Field);
			icons.Add("Interface", Properties.Resources.VSObject_Interface);
			icons.Add("Library", Properties.Resources.VSObject_Library);
			icons.Add(C_METHOD, Properties.Resources.VSObject_Method);
			icons.Add("MethodOverload", Properties.Resources.VSObject_MethodOverload);
			icons.Add("Module", Properties.Resources.VSObject_Module);
			icons.Add("Namespace", Properties.Resources.VSObject_Namespace);
			icons.Add("Object", Properties.Resources.VSObject_Object);
			icons.Add("Properties", Properties.Resources.VSObject_Properties);
			icons.Add("Structure", Properties.Resources.VSObject_Structure);
			icons.Add("Template", Properties.Resources.VSObject_Template);
			icons.Add("TypeDef", Properties.Resources.VSObject_TypeDef);
			icons.Add("Union", Properties.Resources.VSObject_Union);
			icons.Add("ValueType", Properties.Resources.VSObject_ValueType);
			icons.Add("Collapsed", Properties.Resources.Collapsed);
			icons.Add("Expanded", Properties.Resources.Expanded);
			icons.Add("Filter", Properties.Resources.Filter);
			icons.Add("Search", Properties.Resources.Search);
			icons.Add("Properties_Readonly", Properties.Resources.VSObject_Properties_Readonly);
			icons.Add(C_CONSTRUCTOR, Properties.Resources.VSObject_Constructor);
			icons.Add("Sort", Properties.Resources.Sort);
			icons.Add("Group", Properties.Resources.Group);
			icons.Add("Event_Static", Properties.Resources.VSObject_Event_Static);
			icons.Add("Field_Static", Properties.Resources.VSObject_Field_Static);
			icons.Add("Method_Static", Properties.Resources.VSObject_Method_Static);
			icons.Add("Properties_Static", Properties.Resources.VSObject_Properties_Static);
			icons.Add("Properties_Readonly_Static", Properties.Resources.VSObject_Properties_Readonly_Static);
			icons.Add("Pull", Properties.Resources.Pull);
			icons.Add("Push", Properties.Resources.Push);
		}

		#endregion

		/// <summary>
		/// Creates the ImageList used with the interaction symbol.
		/// </summary>
		/// <returns></returns>
		public static ImageList CreateInteractionSymbolList()
		{
			ImageList list = new ImageList();
			list.TransparentColor = System.Drawing.Color.FromArgb(255, 0, 255);
			list.ImageSize = new System.Drawing.Size(16, 16);
			// Images are added in dictionary enumeration order, and ImageIndex returns fixed
			// positions into this list. The indexes hold only while that order matches the order
			// of the Add calls in the static constructor, so reordering, inserting or removing an
			// entry there shifts every index after it.
			foreach( KeyValuePair<string, Bitmap> kvp in icons ) 
			{
				list.Images.Add(kvp.Key, kvp.Value);
			}
			return list;
		}

		/// <summary>
		/// Returns the icon index for the type.
		/// </summary>
		/// <param name="type">The type</param>
		/// <returns></returns>
		public static int ImageIndex(Type type)
		{
			// The order of these checks matters. Exception subclasses are tested before the
			// generic class case, and the listed primitives before IsValueType, so that they get
			// the ValueType icon (21) instead of Structure (17).
			if( type.IsSubclassOf(typeof(Exception)) )
				return 7;
			if( type.IsInterface )
				return 9;								// Interface
			if( type.IsEnum )
				return 4;								// Enum
			if ( type == typeof(Boolean) || type == typeof(SByte) || type == typeof(Byte) || type == typeof(Int16) || type == typeof(UInt16) || type == typeof(Int32) || type == typeof(UInt32) || type == typeof(Int64) || type == typeof(UInt64) || type == typeof(Decimal) || type == typeof(Single) || type == typeof(Double) )
				return 21;								// ValueType
			if( type.IsValueType )
				return 17;								// Structure
			return 1;                                   // Class
		}

		/// <summary>
		/// Returns the icon index of the member.
		/// </summary>
		/// <param name="member">The member</param>
		/// <returns></returns>
		public static int ImageIndex(MemberInfo member)
		{
			// The numbers returned here are positions in the list built by
			// CreateInteractionSymbolList. For example 27 is the "Constructor" entry and 31 is
			// "Field_Static", so they must be kept in step with the order of the Add calls.
			if( member is ConstructorInfo )
				return 27;
			if( member is FieldInfo )
			{
				FieldInfo f = member as FieldInfo;
				if( f.IsStatic )
				{
					// Enum members are static literal fields. Their check must come before
					// IsLiteral, otherwise they would show the constant icon. The instance field
					// named "value__" that backs an enum is not static, so it never reaches this
					// branch and gets the plain field icon.
					if( f.DeclaringType.IsEnum && f.Name != "value__" )
						return 5;
					if( f.IsLiteral )
						return 2;
					return 31;
				}
				else
					return 8;
			}
			if( member is PropertyInfo )
			{
				PropertyInfo p = member as PropertyInfo;
				// A write-only property has no getter, and a read-only one has no setter. Each
				// branch therefore asks for the accessor that must exist, using nonPublic = true
				// so that a private accessor is still found.
				if( ! p.CanWrite )
				{
					if( p.GetGetMethod(true).IsStatic )
						return 34;
					else
						return 26;
				}
				else
				{
					if( p.GetSetMethod(true).IsStatic )
						return 33;
					else
						return 16;
				}
			}
			if( member is MethodInfo )
			{
				MethodInfo m = member as MethodInfo;
				if( m.IsStatic )
					return 32;
				else
					return 11;
			}
			if( member is EventInfo )
			{
				EventInfo e = member as EventInfo;
				// An event has no IsStatic of its own, so it counts as static when its add
				// accessor is static.
				if( e.GetAddMethod(true).IsStatic )
					return 30;
				return 6;            // Event
			}
			return 0;
		}

		// GET CAPTIONS FROM INFOS

		/// <summary>
		/// Returns the caption string of an assembly.
		/// </summary>
		/// <param name="a">The assembly</param>
		/// <returns></returns>
		public static string GetAssemblyCaption(Assembly a)
		{
			if( a == null )
				throw new ArgumentNullException("a");
			AssemblyName assemblyName = a.GetName();
			return assemblyName.Name;
		}

		/// <summary>
		/// Gets the namespace caption.
		/// </summary>
		/// <param name="ns">The namespace.</param>
		/// <returns></returns>
		public static string GetNamespaceCaption(string ns)
		{
			return ns ?? (Resources.ClrTools_DefaultNamespace);
		}

		/// <summary>
		/// Returns the caption string for a type.
		/// </summary>
		/// <param name="t">The type</param>
		/// <returns></returns>
		public static string GetTypeCaption(Type t)
		{
			return GetTypeCaption(t, true);
		}

		/// <summary>
		/// Returns the caption string for a type.
		/// </summary>
		/// <param name="t">The type</param>
		/// <param name="withNestedPath">true to return also the nested path if exists, false otherwise</param>
		/// <returns></returns>
		public static string GetTypeCaption(Type t, bool withNestedPath)
		{
			if( t == typeof(void) )				// vb.net doesn't understands this type of object.
				return "void";
			if( t.IsGenericTypeDefinition || t.IsGenericType )
			{
				StringBuilder caption = new StringBuilder();
				// A nested generic type is prefixed with its declaring type's caption, for example
				// "Outer.Inner<T>". This is done by recursion, which also always includes the
				// outer type's own nesting.
				if( t.IsNested )
					if( withNestedPath )
					{
						caption.Append(GetTypeCaption(t.DeclaringType));
						caption.Append('.');
					}
				// Generic type names carry a backtick arity suffix, for example "List`1". The
				// suffix is cut and replaced with the argument list, which gives "List<T>" for an
				// open type and "List<Int32>" for a closed one.
				int genericPos = t.Name.IndexOf('`');
				if( genericPos > 0 )							// we found the `x
				{
					caption.Append(t.Name.Substring(0, genericPos));			// add the name without the `x
				}
				else
					caption.Append(t.Name);						// add the name as it is
				caption.Append('<');							// add more info about generic arguments
				BuildGenericArgumentsList(caption, t.GetGenericArguments());
				caption.Append('>');
				return caption.ToString();
			}
			if( t.IsGenericParameter )
				return t.Name;
			if( ! t.IsNested || ! withNestedPath )
				return t.Name;
			return GetTypeCaption(t.DeclaringType) + "." + t.Name;
		}

		private static void BuildGenericArgumentsList(StringBuilder sb, IEnumerable<Type> arguments)
		{
			// The separator goes only between items, for example "Dictionary<String, Int32>".
			bool needsSeparator = false;
			foreach( Type arg in arguments )
			{
				if( needsSeparator )
					sb.Append(", ");
				else
					needsSeparator = true;
				sb.Append(GetTypeCaption(arg));
			}
		}

		/// <summary>
		/// Returns the caption string for a property.
		/// </summary>
		/// <param name="property">The property</param>
		/// <param name="nameOnly"><b>true</b> to show only the name, <b>false</b> to show also return types and parameters.</param>
		/// <returns></returns>
		public static string GetPropertyCaption(PropertyInfo property, bool nameOnly)
		{
			if( nameOnly )
				return property.Name;

			StringBuilder caption = new StringBuilder();

			// begin with attribute's name
			caption.Append(property.Name);

			// add indexed parameters (if any)
			ParameterInfo[] indexedParameters = property.GetIndexParameters();
			if( indexedParameters.Length > 0 )
			{
				// add indexed parameters
				caption.Append("[");
				CreateParameterList(caption, indexedParameters);
				caption.Append("]");
			}
			
			// add return type
			caption.Append(" : ");
			caption.Append(GetTypeCaption(property.PropertyType));
			
			// done
			return caption.ToString();
		}

		/// <summary>
		/// Returns the caption string for a method.
		/// </summary>
		/// <param name="method">The method</param>
		/// <param name="nameOnly"><b>true</b> to show only the name, <b>false</b> to show also return types and parameters.</param>
		/// <returns></returns>
		public static string GetMethodCaption(MethodInfo method, bool nameOnly)
		{
			StringBuilder caption = new StringBuilder();

			// begin with method's name
			if( method.IsGenericMethodDefinition || method.IsGenericMethod )
			{
				int genericPos = method.Name.IndexOf('`');
				if( genericPos > 0 )							// we found the `x
				{
					caption.Append(method.Name.Substring(0, genericPos));			// add the name without the `x
				}
				else
					caption.Append(method.Name);						// add the name as it is
				caption.Append('<');							// add more info about generic arguments
				BuildGenericArgumentsList(caption, method.GetGenericArguments());
				caption.Append('>');
			}
			else
				caption.Append(method.Name);

			if( nameOnly )
				return caption.ToString();

			// add method's parameters
			caption.Append("(");
			CreateParameterList(caption, method.GetParameters());
			caption.Append(") : ");

			// add return type
			caption.Append(GetTypeCaption(method.ReturnType));

			// done
			return caption.ToString();

		}

		/// <summary>
		/// Returns the caption string for a field.
		/// </summary>
		/// <param name="field">The field</param>
		/// <returns></returns>
		public static string GetFieldCaption(FieldInfo field)
		{
			return field.Name + " : " + GetTypeCaption(field.FieldType);
		}

		/// <summary>
		/// Returns the caption string for an event.
		/// </summary>
		/// <param name="eventInfo">The event</param>
		/// <param name="nameOnly"><b>true</b> to show only the name, <b>false</b> to show also return types and parameters.</param>
		/// <returns></returns>
		public static string GetEventCaption(EventInfo eventInfo, bool nameOnly)
		{
			if( ! nameOnly )
			{
				if( eventInfo.EventHandlerType != null )
					return eventInfo.Name + " : " + GetTypeCaption(eventInfo.EventHandlerType);
			}
			return eventInfo.Name;
		}

		/// <summary>
		/// Returns the caption string for a constructor.
		/// </summary>
		/// <param name="constructor">The constructor</param>
		/// <param name="nameOnly"><b>true</b> to show only the name, <b>false</b> to show also return types and parameters.</param>
		/// <returns></returns>
		public static string GetConstructorCaption(ConstructorInfo constructor, bool nameOnly)
		{
			if( nameOnly )
				return "new";
			else
			{
				StringBuilder caption = new StringBuilder();

				// add type name (without nested path)
				string typeName = constructor.DeclaringType.Name;
				// The arity suffix is removed so that a constructor of "List`1" shows as
				// "List(...)". Only the simple name is used, never the nested path.
				int i = typeName.IndexOf('`');
				if( i >= 0 )
					typeName = typeName.Substring(0, i);
				caption.Append(typeName);

				// add constructors' parameters
				caption.Append("(");
				CreateParameterList(caption, constructor.GetParameters());
				caption.Append(")");

				return caption.ToString();
			}
		}

		private static void CreateParameterList(StringBuilder sb, IEnumerable<ParameterInfo> parameters)
		{
			bool needsSeparator = false;
			foreach( ParameterInfo parameter in parameters )
			{
				if( needsSeparator )
					sb.Append(", ");
				else
					needsSeparator = true;
				// Out parameters also have a by-ref type, so IsOut is tested first to print "out"
				// instead of "ref".
				if( parameter.IsOut ) sb.Append("out ");
				else if( parameter.ParameterType.IsByRef ) sb.Append("ref ");
				sb.Append(GetTypeCaption(parameter.ParameterType));
				sb.Append(" ");
				sb.Append(parameter.Name);
			}
		}

		/// <summary>
		/// Returns the caption string for a member.
		/// </summary>
		/// <param name="mi">The member</param>
		/// <param name="nameOnly"><b>true</b> to show only the names, <b>false</b> to show also return types and parameters.</param>
		/// <returns></returns>
		public static string GetMemberCaption(MemberInfo mi, bool nameOnly)
		{
			if( mi is ConstructorInfo )
				return GetConstructorCaption(mi as ConstructorInfo, nameOnly);
			if( mi is FieldInfo )
				return GetFieldCaption(mi as FieldInfo);
			if( mi is PropertyInfo )
				return GetPropertyCaption(mi as PropertyInfo, nameOnly);
			if( mi is MethodInfo )
				return GetMethodCaption(mi as MethodInfo, nameOnly);
			if( mi is EventInfo )
				return GetEventCaption(mi as EventInfo, nameOnly);
			return mi.Name;
		}

		#region Descriptors and FindXxx

		// THUNK DATATYPE

		/// <summary>
		/// Gets the descriptor of a type.
		/// </summary>
		/// <param name="type">The type</param>
		/// <returns></returns>
		public static string GetDescriptor(Type type)
		{
			// Types from mscorlib resolve by their full name alone when passed to Type.GetType, so
			// the assembly part is left out. Every other type keeps its assembly-qualified name,
			// which FindType needs to load it again.
			if( type.Assembly.GetName().Name == "mscorlib" )	// makes descriptor shorter and does not specify full framework (exemple 'taskcomponents')
				return type.FullName;
			return type.AssemblyQualifiedName;
		}

		/// <summary>
		/// Gets the descrptor of a parameter.
		/// </summary>
		/// <param name="parameters">The parameters collection.</param>
		/// <returns></returns>
		private static string GetDescriptor(ParameterInfo[] parameters)
		{
			// The block is written as "params {", one tab-indented type per line, then "}".
			// FindParameterTypes reads it back by matching those exact marker lines after
			// trimming.
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("params {");
			for( int i = 0; i < parameters.Length; i++ )
			{
				sb.Append('\t');
				sb.AppendLine(GetDescriptor(parameters[i].ParameterType));
			}
			sb.AppendLine("}");
			return sb.ToString();
		}

		// THUNK CONSTRUCTOR

		/// <summary>
		/// Gets a ConstructorInfo as a string.
		/// </summary>
		/// <param name="constructor">The constructor</param>
		/// <returns></returns>
		public static string GetDescriptor(ConstructorInfo constructor)
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine(C_CONSTRUCTOR);
			// ReflectedType is stored rather than DeclaringType, so an inherited member resolves
			// again through the type it was listed under.
			sb.AppendLine(GetDescriptor(constructor.ReflectedType));
			sb.AppendLine(GetDescriptor(constructor.GetParameters()));
			return sb.ToString();
		}

		// THUNK FIELD

		/// <summary>
		/// Gets the descriptor of a field.
		/// </summary>
		/// <param name="fieldInfo">The field</param>
		/// <returns></returns>
		public static string GetDescriptor(FieldInfo fieldInfo)
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine(C_FIELD);
			sb.AppendLine(GetDescriptor(fieldInfo.ReflectedType));
			sb.AppendLine(fieldInfo.Name);
			sb.AppendLine(GetDescriptor(fieldInfo.FieldType));
			return sb.ToString();
		}

		// THUNK METHOD

		/// <summary>
		/// Gets the descriptor of a method.
		/// </summary>
		/// <param name="methodInfo">The method</param>
		/// <returns></returns>
		public static string GetDescriptor(MethodInfo methodInfo)
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine(C_METHOD);
			sb.AppendLine(GetDescriptor(methodInfo.ReflectedType));
			sb.AppendLine(methodInfo.Name);
			sb.AppendLine(GetDescriptor(methodInfo.GetParameters()));
			sb.AppendLine(GetDescriptor(methodInfo.ReturnType));
			return sb.ToString();
		}
		
		// THUNK PROPERTY

		/// <summary>
		/// Gets the descriptor of a property.
		/// </summary>
		/// <param name="propertyInfo">The property</param>
		/// <returns></returns>
		public static string GetDescriptor(PropertyInfo propertyInfo)
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine(C_PROPERTY);
			sb.AppendLine(GetDescriptor(propertyInfo.ReflectedType));
			sb.AppendLine(propertyInfo.Name);
			sb.AppendLine(GetDescriptor(propertyInfo.PropertyType));
			return sb.ToString();
		}

		// THUNK EVENT

		/// <summary>
		/// Gets the descriptor of an event.
		/// </summary>
		/// <param name="eventInfo">The event</param>
		/// <returns></returns>
		public static string GetDescriptor(EventInfo eventInfo)
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine(C_EVENT);
			sb.AppendLine(GetDescriptor(eventInfo.ReflectedType));
			sb.AppendLine(eventInfo.Name);
			sb.AppendLine(GetDescriptor(eventInfo.EventHandlerType));
			return sb.ToString();
		}

		// COMMON THUNK

		/// <summary>
		/// Finds a type by its descriptor.
		/// </summary>
		/// <param name="descriptor">The descriptor</param>
		/// <returns></returns>
		public static Type FindType(string descriptor)
		{
			// Type.GetType returns null when the name does not resolve. It accepts the
			// assembly-qualified name written by GetDescriptor.
			return Type.GetType(descriptor.Trim());
		}

		/// <summary>
		/// Collects one type per line between a line "params {" and the next "}". Any line before
		/// the block is skipped. An empty block gives an empty array, which selects the
		/// parameterless overload. A line that does not resolve adds null to the array.
		/// </summary>
		private static Type[] FindParameterTypes(IEnumerable<string> lines)
		{
			List<Type> types = new List<Type>();
			bool inParams = false;
			foreach( string line in lines )
			{
				if( inParams )
				{
					if( line.Equals("}") )
						break;
					types.Add(FindType(line));
				}
				// This check runs after the inParams branch, so the "params {" line itself is
				// never read as a type name.
				if( line.Equals("params {") )
					inParams = true;
			}
			return types.ToArray();
		}

		/// <summary>
		/// Finds a ConstructorInfo from its string representation.
		/// </summary>
		/// <param name="descriptor">The constructor</param>
		/// <returns></returns>
		public static ConstructorInfo FindConstructor(string descriptor)
		{
			// Every descriptor line ends with AppendLine, which emits "\r\n" on Windows. The
			// string is split on '\n' only, and each line is trimmed so the trailing '\r' and any
			// '\t' indent are removed before comparing.
			string trimmedDescriptor = descriptor.Trim(new char[] {' ', '\t', '\n', '\r'});
			string[] lines = trimmedDescriptor.Split('\n');
			lines = Array.ConvertAll(lines, l => l.Trim());
			// lines[0] is read before the length check, which is safe because Split always returns
			// at least one element. A constructor descriptor has the kind, the type, "params {"
			// and "}" at minimum, which makes four lines.
			if ( (! lines[0].Equals(C_CONSTRUCTOR)) || (lines.Length < 4) )
				throw new ArgumentException(Resources.ClrTools_FindConstructor_InvalidConstructorDescription);

			Type type = FindType(lines[1]);
			Type[] parameterTypes = FindParameterTypes(lines);
			return type.GetConstructor(parameterTypes);
		}

		/// <summary>
		/// Finds a FieldInfo from its string representation.
		/// </summary>
		/// <param name="descriptor">The field</param>
		/// <returns></returns>
		public static FieldInfo FindField(string descriptor)
		{
			string trimmedDescriptor = descriptor.Trim(new char[] {' ', '\t', '\n', '\r'});
			string[] lines = trimmedDescriptor.Split('\n');
			lines = Array.ConvertAll(lines, l => l.Trim());
			if ( (! lines[0].Equals(C_FIELD)) || (lines.Length < 4) )
				throw new ArgumentException(Resources.ClrTools_FindField_InvalidFieldDescription);

			Type type = FindType(lines[1]);
			// Only the name is used. The stored field type line (lines[3]) is not compared, and a
			// missing field returns null.
			return type.GetField(lines[2]);
		}

		/// <summary>
		/// Finds a MethodInfo from its string representation.
		/// </summary>
		/// <param name="descriptor">The method</param>
		/// <returns></returns>
		public static MethodInfo FindMethod(string descriptor)
		{
			string trimmedDescriptor = descriptor.Trim(new char[] {' ', '\t', '\n', '\r'});
			string[] lines = trimmedDescriptor.Split('\n');
			lines = Array.ConvertAll(lines, l => l.Trim());
			// A method descriptor needs at least the kind, the type, the name, "params {", "}" and
			// the return type, so six lines. The return type line is written but is never used for
			// the lookup.
			if ((! lines[0].Equals(C_METHOD)) || (lines.Length < 6))
				throw new ArgumentException(Resources.ClrTools_FindMethod_InvalidMethodDescription);
			
			Type type = FindType(lines[1]);
			Type[] parameterTypes = FindParameterTypes(lines);
			// The lookup goes by name and parameter types only, using the default public binding.
			// A method that resolves to nothing returns null here. An unresolved type makes the
			// next call fail on null.
			return type.GetMethod(lines[2], parameterTypes);
		}

		/// <summary>
		/// Finds a PropertyInfo from its string representation.
		/// </summary>
		/// <param name="descriptor">The property</param>
		/// <returns></returns>
		public static PropertyInfo FindProperty(string descriptor)
		{
			string trimmedDescriptor = descriptor.Trim(new char[] {' ', '\t', '\n', '\r'});
			string[] lines = trimmedDescriptor.Split('\n');
			lines = Array.ConvertAll(lines, l => l.Trim());
			if ((! lines[0].Equals(C_PROPERTY)) || (lines.Length < 4))
				throw new ArgumentException(Resources.ClrTools_FindProperty_InvalidPropertyDescription);
			
			Type type = FindType(lines[1]);
			// GetProperty by name alone throws AmbiguousMatchException when the type has several
			// indexers or overloads sharing that name. In that case the stored property type
			// (lines[3]) selects the first matching property.
			try
			{
				return type.GetProperty(lines[2]);
			}
			catch( AmbiguousMatchException )
			{
				Type propertyType = FindType(lines[3]);
				foreach( PropertyInfo pi in type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static) )
				{
					if( pi.Name == lines[2] && pi.PropertyType == propertyType )
						return pi;
				}
				throw;
			}
		}

		/// <summary>
		/// Finds an EventInfo from its string representation.
		/// </summary>
		/// <param name="descriptor">The event</param>
		/// <returns></returns>
		public static EventInfo FindEvent(string descriptor)
		{
			string trimmedDescriptor = descriptor.Trim(new char[] {' ', '\t', '\n', '\r'});
			string[] lines = trimmedDescriptor.Split('\n');
			lines = Array.ConvertAll(lines, l => l.Trim());
			if ((! lines[0].Equals(C_EVENT)) || (lines.Length < 4))
				throw new ArgumentException(Resources.ClrTools_FindEvent_InvalidEventDescription);
			
			// Unlike the other Find methods, this one reports an unresolved type or event with an
			// exception that includes the failing line, instead of returning null or throwing a
			// NullReferenceException.
			Type type = FindType(lines[1]);
			if( type == null )
				throw new Exception(Resources.ClrTools_FindEvent_TypeNotFound + "\n" + lines[1]);
			EventInfo evt = type.GetEvent(lines[2]);
			if( evt == null )
				throw new Exception(Resources.ClrTools_FindEvent_EventNotFound + "\n" + lines[2]);
			return evt;
		}

		#endregion

		#region Checkers

		/// <summary>
		/// Checks whether an object is candidate to be bound to a node.
		/// </summary>
		/// <param name="t">The type</param>
		/// <param name="noNested">true to filter out nested types, false otherwise</param>
		/// <param name="msg"></param>
		/// <returns></returns>
		public static bool CheckType(Type t, bool noNested, out string msg)
		{
			// Top-level types must be public, and nested types must be nested-public. Being public
			// inside a non-public outer type is not enough, because IsNestedPublic only looks at
			// the type's own visibility.
			if( ! t.IsNested && ! t.IsPublic || t.IsNested && ! t.IsNestedPublic )
			{
				msg = Resources.ClrTools_CheckType_TypeIsNotPublic;
				return false;
			}
			if( noNested && t.IsNested )
			{
				msg = Resources.ClrTools_CheckType_TypeIsNested;
				return false;
			}
			msg = null;
			return true;
		}

		/// <summary>
		/// Checks whether an object is candidate to be bound to a node.
		/// </summary>
		/// <param name="ci">The constructor</param>
		/// <param name="msg"> </param>
		/// <returns></returns>
		public static bool CheckConstructor(ConstructorInfo ci, out string msg)
		{
			if( ! ci.IsPublic )
			{
				msg = Resources.ClrTools_CheckConstructor_ConstructorIsNotPublic;
				return false;
			}
			msg = null;
			return true;
		}

		/// <summary>
		/// Checks whether an object is candidate to be bound to a node.
		/// </summary>
		/// <param name="mi">The method</param>
		/// <param name="mustBeStatic"></param>
		/// <param name="msg"></param>
		/// <returns></returns>
		public static bool CheckMethod(MethodInfo mi, bool mustBeStatic, out string msg)
		{
			if( ! CheckMethod(mi, out msg) )
				return false;

			if( mustBeStatic )
			{
				if( ! mi.IsStatic )
				{
					msg = Resources.ClrTools_CheckMethod_MethodIsNotStatic;
					return false;
				}
			}
			else
			{
				if( mi.IsStatic )
				{
					msg = Resources.ClrTools_CheckMethod_MethodIsStatic;
					return false;
				}
			}

			msg = null;
			return true;
		}

		/// <summary>
		/// Checks whether an object is candidate to be bound to a node.
		/// </summary>
		/// <param name="mi">The method</param>
		/// <param name="msg"> </param>
		/// <returns></returns>
		public static bool CheckMethod(MethodInfo mi, out string msg)
		{
			if( ! mi.IsPublic )
			{
				msg = Resources.ClrTools_CheckMethod_MethodIsNotPublic;
				return false;
			}
			if( mi.IsGenericMethodDefinition )
			{
				msg = Resources.ClrTools_CheckMethod_MethodIsGenericMethodDefinition;
				return false;
			}
			if( IsAccessor(mi) )
			{
				msg = Resources.ClrTools_CheckMethod_MethodIsAccessorOrEventBinder;
				return false;
			}
			msg = null;
			return true;
		}

		private static bool IsAccessor(MethodInfo mi)
		{
			string name = mi.Name;
			// Filters by naming convention, not by IsSpecialName. Any public method whose name
			// starts with these prefixes is hidden as well.
			if( name.StartsWith("get_") || name.StartsWith("set_") )
				return true;
			if( name.StartsWith("add_") || name.StartsWith("remove_") )
				return true;
			return false;
		}

		/// <summary>
		/// Checks whether a property can be used as a Getter
		/// </summary>
		/// <param name="pi"></param>
		/// <param name="mustBeStatic"></param>
		/// <param name="msg"></param>
		/// <returns></returns>
		public static bool CheckPropertyGet(PropertyInfo pi, bool mustBeStatic, out string msg)
		{
			if( ! CheckPropertyGet(pi, out msg) )
				return false;
			
			// CheckPropertyGet has already confirmed a public getter, so GetGetMethod() without
			// nonPublic is not null here. The setter variant relies on the same guarantee.
			MethodInfo mi = pi.GetGetMethod();

			if( mustBeStatic )
			{
				if( ! mi.IsStatic )
				{
					msg = Resources.ClrTools_CheckProperty_PropertyIsNotStatic;
					return false;
				}
			}
			else
			{
				if( mi.IsStatic )
				{
					msg = Resources.ClrTools_CheckProperty_PropertyIsStatic;
					return false;
				}
			}

			msg = null;
			return true;
		}

		/// <summary>
		/// Checks whether a property can be used as a Getter
		/// </summary>
		/// <param name="pi">The property</param>
		/// <param name="msg"> </param>
		/// <returns></returns>
		public static bool CheckPropertyGet(PropertyInfo pi, out string msg)
		{
			if( ! pi.CanRead )
			{
				msg = Resources.ClrTools_CheckPropertyGet_PropertyNotReadable;
				return false;
			}
			MethodInfo m = pi.GetGetMethod(true);
			if( m == null )
			{
				msg = Resources.ClrTools_CheckPropertyGet_PropertyHasNoGetter;
				return false;
			}
			if( ! m.IsPublic )
			{
				msg = Resources.ClrTools_CheckPropertyGet_PropertyHasNoPublicGetter;
				return false;
			}
			msg = null;
			return true;
		}

		/// <summary>
		/// Checks whether a property can be used as a Setter
		/// </summary>
		/// <param name="pi"></param>
		/// <param name="mustBeStatic"></param>
		/// <param name="msg"></param>
		/// <returns></returns>
		public static bool CheckPropertySet(PropertyInfo pi, bool mustBeStatic, out string msg)
		{
			if( ! CheckPropertySet(pi, out msg) )
				return false;
			
			MethodInfo mi = pi.GetSetMethod();

			if( mustBeStatic )
			{
				if( ! mi.IsStatic )
				{
					msg = Resources.ClrTools_CheckProperty_PropertyIsNotStatic;
					return false;
				}
			}
			else
			{
				if( mi.IsStatic )
				{
					msg = Resources.ClrTools_CheckProperty_PropertyIsStatic;
					return false;
				}
			}

			msg = null;
			return true;
		}

		/// <summary>
		/// Checks whether a property can be used as a Setter
		/// </summary>
		/// <param name="pi">The property</param>
		/// <param name="msg"> </param>
		/// <returns></returns>
		public static bool CheckPropertySet(PropertyInfo pi, out string msg)
		{
			if( ! pi.CanWrite )
			{
				msg = Resources.ClrTools_CheckPropertySet_PropertyIsNotWritable;
				return false;
			}
			MethodInfo m = pi.GetSetMethod(true);
			if( m == null )
			{
				msg = Resources.ClrTools_CheckPropertySet_PropertyHasNoSetter;
				return false;
			}
			if( ! m.IsPublic )
			{
				msg = Resources.ClrTools_CheckPropertySet_PropertyHasNoPublicSetter;
				return false;
			}
			msg = null;
			return true;
		}

		/// <summary>
		/// Checks whether a field can be used for Getter or Setter.
		/// </summary>
		/// <param name="fi">The field</param>
		/// <param name="mustBeStatic"> </param>
		/// <param name="writeable"></param>
		/// <param name="msg"></param>
		/// <returns></returns>
		public static bool CheckField(FieldInfo fi, bool mustBeStatic, bool writeable, out string msg)
		{
			// The result is judged by msg, not by the return value. Every failing path sets msg to
			// a non-null value and every passing path sets it to null.
			CheckField(fi, mustBeStatic, out msg);
			if( msg != null )
				return false;
			if( writeable )
			{
				if( fi.IsInitOnly || fi.IsLiteral )
				{
					msg = Resources.ClrTools_CheckField_FieldIsReadonly;
					return false;
				}
			}
			return true;
		}
		
		/// <summary>
		/// Checks whether a field can be used for Getter or Setter.
		/// </summary>
		/// <param name="fi">The field</param>
		/// <param name="mustBeStatic"> </param>
		/// <param name="msg"></param>
		/// <returns></returns>
		public static bool CheckField(FieldInfo fi, bool mustBeStatic, out string msg)
		{
			CheckField(fi, out msg);
			if( msg != null )
				return false;
			if( mustBeStatic )
			{
				if( ! fi.IsStatic )
				{
					msg = Resources.ClrTools_CheckField_FieldIsNotStatic;
					return false;
				}
			}
			else
			{
				if( fi.IsStatic )
				{
					msg = Resources.ClrTools_CheckField_FieldIsStatic;
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Checks whether a field can be used for Getter or Setter.
		/// </summary>
		/// <param name="fi">The field</param>
		/// <param name="msg"> </param>
		/// <returns></returns>
		public static bool CheckField(FieldInfo fi, out string msg)
		{
			if( ! fi.IsPublic )
			{
				msg = Resources.ClrTools_CheckField_FieldIsNotPublic;
				return false;
			}
			msg = null;
			return true;
		}

		/// <summary>
		/// Checks whether an event can be used.
		/// </summary>
		/// <param name="ei"></param>
		/// <param name="msg"></param>
		/// <returns></returns>
		public static bool CheckEvent(EventInfo ei, out string msg)
		{
            msg = null;
			return true;
		}

		/// <summary>
		/// Checks whether an event can be used.
		/// </summary>
		/// <param name="ei"></param>
		/// <param name="mustBeStatic"></param>
		/// <param name="msg"></param>
		/// <returns></returns>
		public static bool CheckEvent(EventInfo ei, bool mustBeStatic, out string msg)
		{
			if( mustBeStatic )
			{
				// A static event is detected through its add accessor, as in ImageIndex.
				if( ! ei.GetAddMethod(true).IsStatic )
				{
					msg = Resources.ClrTools_CheckEvent_EventIsNotStatic;
					return false;
				}
			}
			else
			{
				if( ei.GetAddMethod(true).IsStatic )
				{
					msg = Resources.ClrTools_CheckEvent_EventIsStatic;
					return false;
				}
			}
			msg = null;
			return true;
		}

		#endregion

		#region Get Infos

		/// <summary>
		/// Gets all types of an assembly.
		/// </summary>
		/// <param name="a"> </param>
		/// <param name="noNested"></param>
		/// <returns></returns>
		public static IEnumerable<Type> GetTypes(Assembly a, bool noNested)
		{
			Type[] types;
			try
			{
				// When some types fail to load, the whole assembly is listed as empty and a
				// warning is traced, instead of keeping the types that did load.
				types = a.GetTypes();
			}
			catch ( ReflectionTypeLoadException rtle )
			{
				CoreTrace.Warning(100200, string.Format(Resources.ClrTools_GetTypes_TypeLoadException, a.GetName().Name), rtle);
				types = new Type[] {};
			}
			foreach( Type t in types )
			{
				string msg;
				if( CheckType(t, noNested, out msg) )
					yield return t;
			}
		}

		/// <summary>
		/// Gets all nested types of a type.
		/// </summary>
		/// <param name="t">The type</param>
		/// <returns></returns>
		public static IEnumerable<Type> GetTypes(Type t)
		{
			foreach( Type nt in t.GetNestedTypes() )
			{
				string msg;
				if( CheckType(nt, false, out msg) )
					yield return nt;
			}
		}

		/// <summary>
		/// Gets the public constructors of a type.
		/// </summary>
		/// <param name="t">The type</param>
		/// <returns></returns>
		public static IEnumerable<ConstructorInfo> GetConstructors(Type t)
		{
			// Static constructors are excluded by the binding flags. CheckConstructor then only
			// repeats the public test.
			foreach( ConstructorInfo ci in t.GetConstructors(BindingFlags.Instance | BindingFlags.Public) )
			{
				string msg;
				if( CheckConstructor(ci, out msg) )
					yield return ci;
			}
		}

		/// <summary>
		/// Gets the public methods of a type.
		/// </summary>
		/// <param name="t">The type</param>
		/// <param name="mustBeStatic"></param>
		/// <returns></returns>
		public static IEnumerable<MethodInfo> GetMethods(Type t, bool mustBeStatic)
		{
			BindingFlags attrs = BindingFlags.Public;
			attrs |= mustBeStatic ? BindingFlags.Static : BindingFlags.Instance;
			foreach( MethodInfo mi in t.GetMethods(attrs) )
			{
				string msg;
				if( CheckMethod(mi, mustBeStatic, out msg) )
					yield return mi;
			}
		}

		/// <summary>
		/// Gets the public methods of a type.
		/// </summary>
		/// <param name="t">The type</param>
		/// <returns></returns>
		public static IEnumerable<MethodInfo> GetMethods(Type t)
		{
			foreach( MethodInfo mi in t.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static) )
			{
				string msg;
				if( CheckMethod(mi, out msg) )
					yield return mi;
			}
		}

		/// <summary>
		/// Gets the public properties of a type.
		/// </summary>
		/// <param name="t">The type</param>
		/// <param name="mustBeStatic"></param>
		/// <param name="writeable"></param>
		/// <returns></returns>
		public static IEnumerable<PropertyInfo> GetProperties(Type t, bool mustBeStatic, bool writeable)
		{
			BindingFlags attrs = BindingFlags.Public;
			attrs |= mustBeStatic ? BindingFlags.Static : BindingFlags.Instance;
			foreach( PropertyInfo pi in t.GetProperties(attrs) )
			{
				string msg;
				if( writeable ? CheckPropertySet(pi, mustBeStatic, out msg) : CheckPropertyGet(pi, mustBeStatic, out msg) )
					yield return pi;
			}
		}

		/// <summary>
		/// Gets the public properties of a type.
		/// </summary>
		/// <param name="t">The type</param>
		/// <param name="mustBeStatic"></param>
		/// <returns></returns>
		public static IEnumerable<PropertyInfo> GetProperties(Type t, bool mustBeStatic)
		{
			BindingFlags attrs = BindingFlags.Public;
			attrs |= mustBeStatic ? BindingFlags.Static : BindingFlags.Instance;
			foreach( PropertyInfo pi in t.GetProperties(attrs) )
			{
				string msg;
				// A property is kept if it has either a public getter or a public setter that
				// matches the static requirement. When both checks fail, msg holds the setter's
				// reason.
				if( CheckPropertyGet(pi, mustBeStatic, out msg) || CheckPropertySet(pi, mustBeStatic, out msg) )
					yield return pi;
			}
		}

		/// <summary>
		/// Gets the public properties of a type.
		/// </summary>
		/// <param name="t">The type</param>
		/// <returns></returns>
		public static IEnumerable<PropertyInfo> GetProperties(Type t)
		{
			foreach( PropertyInfo pi in t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static) )
			{
				string msg;
				if( CheckPropertySet(pi, out msg) || CheckPropertyGet(pi, out msg) )
					yield return pi;
			}
		}

		/// <summary>
		/// Gets the public fields of a type.
		/// </summary>
		/// <param name="t">The type</param>
		/// <param name="mustBeStatic"> </param>
		/// <param name="writeable"></param>
		/// <returns></returns>
		public static IEnumerable<FieldInfo> GetFields(Type t, bool mustBeStatic, bool writeable)
		{
			BindingFlags attrs = BindingFlags.Public;
			attrs |= mustBeStatic ? BindingFlags.Static : BindingFlags.Instance;
			foreach( FieldInfo fi in t.GetFields(attrs) )
			{
				string msg;
				if( CheckField(fi, mustBeStatic, writeable, out msg) )
					yield return fi;
			}
		}

		/// <summary>
		/// Gets the public fields of a type.
		/// </summary>
		/// <param name="t">The type</param>
		/// <param name="mustBeStatic"></param>
		/// <returns></returns>
		public static IEnumerable<FieldInfo> GetFields(Type t, bool mustBeStatic)
		{
			BindingFlags attrs = BindingFlags.Public;
			attrs |= mustBeStatic ? BindingFlags.Static : BindingFlags.Instance;
			foreach( FieldInfo fi in t.GetFields(attrs) )
			{
				string msg;
				if( CheckField(fi, mustBeStatic, out msg) )
					yield return fi;
			}
		}

		/// <summary>
		/// Gets the public fields of a type.
		/// </summary>
		/// <param name="t">The type</param>
		/// <returns></returns>
		public static IEnumerable<FieldInfo> GetFields(Type t)
		{
			foreach( FieldInfo fi in t.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static) )
			{
				string msg;
				if( CheckField(fi, out msg) )
					yield return fi;
			}
		}

		/// <summary>
		/// Gets the public events of a type.
		/// </summary>
		/// <param name="t">The type</param>
		/// <param name="mustBeStatic"> </param>
		/// <returns></returns>
		public static IEnumerable<EventInfo> GetEvents(Type t, bool mustBeStatic)
		{
			BindingFlags attrs = BindingFlags.Public;
			attrs |= mustBeStatic ? BindingFlags.Static : BindingFlags.Instance;
			foreach( EventInfo ei in t.GetEvents(attrs) )
			{
				string msg;
				if( CheckEvent(ei, mustBeStatic, out msg) )
					yield return ei;
			}
		}

		/// <summary>
		/// Gets the public events of a type.
		/// </summary>
		/// <param name="t">The type</param>
		/// <returns></returns>
		public static IEnumerable<EventInfo> GetEvents(Type t)
		{
			foreach( EventInfo ei in t.GetEvents(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static) )
			{
				string msg;
				if( CheckEvent(ei, out msg) )
					yield return ei;
			}
		}

		/// <summary>
		/// Gets the public members of a type.
		/// </summary>
		/// <param name="t">The type</param>
		/// <returns></returns>
		public static IEnumerable<MemberInfo> GetMember(Type t)
		{
			// Lists instance members only: fields first, then properties, then methods.
			// Constructors, events and static members are left out.
			foreach( FieldInfo fi in t.GetFields(BindingFlags.Public | BindingFlags.Instance) )
			{
				string msg;
				if( CheckField(fi, false, out msg) )
					yield return fi;
			}
			foreach( PropertyInfo pi in t.GetProperties(BindingFlags.Public | BindingFlags.Instance) )
			{
				string msg;
				if( CheckPropertyGet(pi, false, out msg) || CheckPropertySet(pi, false, out msg) )
					yield return pi;
			}
			foreach( MethodInfo mi in t.GetMethods(BindingFlags.Public | BindingFlags.Instance) )
			{
				string msg;
				if( CheckMethod(mi, false, out msg) )
					yield return mi;
			}
		}

		#endregion

		public static void ConfigNodesParallelisation(INode node, Type boundType)
		{
			// Controls are bound to the Windows Forms UI thread and DispatcherObjects to their WPF
			// thread. Nodes of these types get a single-thread context id so that they run on that
			// thread when needed. IsSubclassOf is false for Control or DispatcherObject itself, so
			// those exact types are left unchanged, and so is every other type.
			if (boundType.IsSubclassOf(typeof(Control)))
			{
				node.SingleThreadContextId = "winforms";
				node.Parallelizing = Parallelizing.SingleThreaded;
			}
			else if (boundType.IsSubclassOf(typeof(DispatcherObject)))
			{
				node.SingleThreadContextId = "wpf";
				node.Parallelizing = Parallelizing.SingleThreaded;
			}
		}

	}
}
