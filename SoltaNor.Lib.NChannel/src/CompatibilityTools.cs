/*
 * Decides which data type a port connection may carry. An output port is accepted only if its
 * declared type is marked Serializable; for an array, its element type is checked, at any nesting
 * depth. An input port is always accepted, resolving to its first supported type or to object.
 */
using System;
using SoltaNor.Core;

namespace SoltaNor.Lib.NChannel
{
    class CompatibilityTools
    {
        private static bool IsSerializable(Type t)
        {
            // Recursion unwraps nested arrays, so a jagged array is judged by its innermost
            // element type.
            if (t.IsArray) return IsSerializable(t.GetElementType());
            return t.GetCustomAttributes(typeof(SerializableAttribute), false).Length > 0;
        }

        public static bool OutPortSerializableCompatibilityChecker(OutPort oP, out Type result)
        {
            if (oP.SupportedType != null && IsSerializable(oP.SupportedType))
            {
                result = oP.SupportedType;
                return true;
            }
            else
            {
                result = null;
                return false;
            }
        }

        public static bool InPortAnyCompatibilityChecker(InPort iP, out Type result)
        {
            var ts = iP.SupportedTypes;
            result = ts.Length > 0 ? ts[0] : typeof(object);
            return true;
        }
    }
}
