/*
 * Node whose user-written VB.NET source is compiled at run time, taking from the assembly the
 * public static method named by CodeName. Results, failures included, are kept in a static cache
 * shared by all instances and keyed by the exact source text, so identical source is compiled only
 * once. The constructor fills in a starting template with the user name and date in its header.
 */
using System;
using SoltaNor.Core;
using SoltaNor.Ext.Objects;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Linq;

namespace SoltaNor.Lib.Objects
{
    [ResourceNodeInfo("CLR")]
    public class NVBNETCode : NCode
    {
        /// <summary>
        /// Keyed by the source text. Failed compilations are cached too.
        /// </summary>
        private static ConcurrentDictionary<string, CodeCompilerResult> cache = new ConcurrentDictionary<string, CodeCompilerResult>();

        #region Cache

        private static CodeCompilerResult GetCachedCompilation(string source)
        {
            CodeCompilerResult cr;
            // Returns null on a miss, which Compile treats as not compiled yet.
            return cache.TryGetValue(source, out cr) ? cr : null;
        }

        private static void AddCompilationToCache(string source, CodeCompilerResult cr)
        {
            // The indexer adds or replaces, so storing the same source twice keeps the last
            // result.
            cache[source] = cr;
        }

        #endregion Cache

        public NVBNETCode()
        {
            // FormatString fills {0} and {1} with the author and date captions and {2} and {3}
            // with the user name and short date; the VB template has no braces, so nothing needs
            // escaping.
            SetCodeSourceWithoutCompilation(
                @"' 
' {0}: {2}
' {1}: {3}
'

Imports System
Imports System.Text
Imports System.Collections.Generic
Imports SoltaNor.Core
Imports SoltaNor.Types.Base

Namespace SoltaNor.SoftNode
    Public Class SoftNode

        Public Shared Function Work(ByVal a As Integer, ByVal b As Integer) As Integer
            Return(a + b)
        End Function

    End Class
End Namespace
".FormatString(
                    Properties.Resources.Author,
                    Properties.Resources.Date,
                    Environment.UserName,
                    DateTime.Now.ToShortDateString()));
        }

        public override string CodeLanguageCaption
        {
            get { return Properties.Resources.CodeLanguageVBNET; }
        }

        public override SoltaNor.Ext.Objects.CodeLanguage CodeLanguage
        {
            get { return SoltaNor.Ext.Objects.CodeLanguage.VBNet; }
        }

        protected override SoltaNor.Ext.Objects.CodeCompilerResult Compile()
        {
            string codeSource = this.CodeSource;

            // look in cache
            CodeCompilerResult cr = GetCachedCompilation(codeSource);
            // A cached failure is returned as well, so unchanged source with errors is not
            // compiled again.
            if (cr != null) return cr;

            try
            {
                // compile run-time source
                Microsoft.VisualBasic.VBCodeProvider cp = new Microsoft.VisualBasic.VBCodeProvider();
                CompilerParameters compilerParams = this.CreateDefaultCompilerParameters();
                CompilerResults results = cp.CompileAssemblyFromSource(compilerParams, codeSource);
                // Only real errors make the result an error; warnings alone do not.
                if (results.Errors.HasErrors)
                {
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    // Once any error exists, every entry, warnings included, goes into the error
                    // text.
                    foreach (CompilerError ce in results.Errors) sb.AppendLine(ce.ToString());
                    cr = new CodeCompilerResult(sb.ToString());
                }
                else
                {
                    string mName = this.CodeName;

                    // The name comparison is ordinal and case-sensitive even though VB identifiers
                    // are not, so CodeName must match the spelling in the source; the first
                    // matching public Shared method is taken.
                    var type = results.CompiledAssembly.GetTypes().SelectMany(t => t.GetMethods(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public)
                        .Where(mi => mi.Name.Equals(mName))).FirstOrDefault();

                    cr = type == null ? new CodeCompilerResult(Properties.Resources.Compile_StaticMethodNotFound.FormatString(mName)) : new CodeCompilerResult(type);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the compiler or from reading the assembly's types become an
                // error result holding the exception text, cached like compiler errors.
                cr = new CodeCompilerResult(ex.ToString());
            }

            AddCompilationToCache(codeSource, cr);

            return cr;
        }
    }
}
