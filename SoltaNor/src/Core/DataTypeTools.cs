using System;
using System.Collections.Generic;
using System.Linq;

namespace SoltaNor.Core
{
    /// <summary>
    /// Type matching of connections and value conversion with the registered converters.
    /// </summary>
    public static class DataTypeTools
    {
        private static readonly List<ITypeConverter> converters = new List<ITypeConverter>();

        public static void RegisterTypeConverter(ITypeConverter converter)
        {
            lock (converters)
                converters.Add(converter);
        }

        private static ITypeConverter FindConverter(Type to, Type from)
        {
            lock (converters)
                return converters.FirstOrDefault(c => c.CheckSupport(to, from));
        }

        /// <summary>
        /// True when a value of type <paramref name="from"/> can be given to <paramref name="to"/>,
        /// directly or with a registered converter.
        /// </summary>
        public static bool IsAssignableWithConversion(Type to, Type from)
        {
            return to.IsAssignableFrom(from) || FindConverter(to, from) != null;
        }

        /// <summary>
        /// Chooses the type a connection carries: an untyped side matches anything; otherwise the
        /// first in port type that the out port type is assignable to, else the first one a
        /// registered converter reaches.
        /// </summary>
        public static bool MatchConnectionDataType(InPort iP, OutPort oP, out Type type)
        {
            Type[] inTypes = iP.SupportedTypes;
            Type outType = oP.SupportedType;
            if (inTypes.Length == 0 || outType == null)
            {
                type = outType ?? (inTypes.Length == 1 ? inTypes[0] : typeof(object));
                return true;
            }
            type = inTypes.FirstOrDefault(t => t.IsAssignableFrom(outType))
                   ?? inTypes.FirstOrDefault(t => FindConverter(t, outType) != null);
            return type != null;
        }

        /// <summary>
        /// Converts <paramref name="o"/> to <paramref name="to"/> with a registered converter,
        /// else as <see cref="Convert.ChangeType(object, Type)"/> does for convertible values.
        /// </summary>
        public static object DoConversion(object o, Type to)
        {
            if (o == null || to.IsInstanceOfType(o))
                return o;
            ITypeConverter c = FindConverter(to, o.GetType());
            if (c != null)
                return c.DoConversion(o, to);
            if (o is IConvertible && typeof(IConvertible).IsAssignableFrom(to))
                return to.IsEnum ? Enum.ToObject(to, o) : Convert.ChangeType(o, to, System.Globalization.CultureInfo.InvariantCulture);
            throw new InvalidCastException(o.GetType().FullName + " -> " + to.FullName);
        }

        /// <summary>
        /// A readable type name, with generic arguments: <c>Matrix&lt;Single&gt;</c>.
        /// </summary>
        public static string BuildTypeName(Type t)
        {
            if (t.IsArray)
                return BuildTypeName(t.GetElementType()) + "[" + new string(',', t.GetArrayRank() - 1) + "]";
            if (!t.IsGenericType)
                return t.Name;
            string name = t.Name.Substring(0, t.Name.IndexOf('`'));
            return name + "<" + string.Join(", ", t.GetGenericArguments().Select(BuildTypeName)) + ">";
        }
    }
}
