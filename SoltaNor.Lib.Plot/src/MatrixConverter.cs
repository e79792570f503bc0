using System;

using SoltaNor.Core;
using SoltaNor.Types.Base;

namespace SoltaNor.Lib.Plot
{
    /// <summary>
    /// Lets a Matrix&lt;T&gt; out port feed a T[,] in port of the plots: the value crosses through the
    /// implicit operator the matrix declares, which hands over its array ([x, y]) without copying.
    /// </summary>
    internal class MatrixConverter : ITypeConverter
    {
        public bool CheckSupport(Type to, Type from)
        {
            return from.IsGenericType && from.GetGenericTypeDefinition() == typeof(Matrix<>) &&
                   to == from.GetGenericArguments()[0].MakeArrayType(2);
        }

        public object DoConversion(object o, Type to)
        {
            return o.GetType().GetMethod("op_Implicit", new[] { o.GetType() }).Invoke(null, new[] { o });
        }

        private static bool init = false;
        internal static void Initialize()
        {
            if (init)
                return;
            DataTypeTools.RegisterTypeConverter(new MatrixConverter());
            init = true;
        }
    }
}
