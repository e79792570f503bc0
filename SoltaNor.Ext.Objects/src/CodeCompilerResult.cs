using System;
using System.Reflection;

namespace SoltaNor.Ext.Objects
{
    /// <summary>
    /// The outcome of compiling the source of an <see cref="NCode"/> node: the static method
    /// named by CodeName, or the compiler's error message.
    /// </summary>
    public class CodeCompilerResult
    {
        public CodeCompilerResult(string errorMessage)
        {
            ErrorMessage = errorMessage;
        }

        public CodeCompilerResult(MethodInfo method)
        {
            Method = method;
        }

        public bool IsSuccess
        {
            get { return Method != null; }
        }

        public MethodInfo Method { get; }

        public string ErrorMessage { get; }
    }

    public static class StringExtensions
    {
        /// <summary>
        /// <see cref="string.Format(string, object[])"/> with this string as the format.
        /// </summary>
        public static string FormatString(this string format, params object[] args)
        {
            return string.Format(format, args);
        }
    }
}
