/*
 * Node that runs user-written code compiled into a static method. Setting CodeSource calls the
 * derived Compile. On success the compiled method becomes the node's MethodBase, which rebuilds
 * the ports; on failure the error is shown in a message box. One control panel is shared by all
 * nodes and bound to whichever node is currently showing it. The code name and source are
 * persisted, and restoring a source compiles it again.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Reflection;
using System.Windows.Forms;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Persistence;
using SoltaNor.Types.Base;

namespace SoltaNor.Ext.Objects
{
    public abstract class NCode: AbstractMethodBase
    {
        #region Public Static Final Fields

        /// <summary>
        /// Shared by all nodes to name in-memory assemblies. Next() is non-negative, so X8 yields
        /// eight hex digits, e.g. 255 gives "SoltaNor.SoftNode.000000FF.dll".
        /// </summary>
        private static readonly Random assemblyNameRandom = new Random();

        #endregion

        #region Private Static Fields
        
        /// <summary>
        /// Created on first use by ControlPanel and then reused for every node.
        /// </summary>
        private static CodeControlPanel controlPanel = null;

        #endregion

        #region Private Static Properties

        private static CodeControlPanel ControlPanel
        {
            get
            {
                return controlPanel ?? (controlPanel = new CodeControlPanel());
            }
        }
        
        #endregion

        #region Private Fields

        private string fsCodeName = "Work";

        private string fsCode = null;
        
        /// <summary>
        /// True only after a successful compile of the current source; CodeSource uses it to
        /// compile the same text again after a failure.
        /// </summary>
        private bool compiled = false;

        #endregion
        
        #region Public Methods
                 
        protected NCode()
        {
        }

        protected string CreateInMemoryAssemblyName()
        {
            return string.Format("SoltaNor.SoftNode.{0:X8}.dll", assemblyNameRandom.Next());
        }

        protected CompilerParameters CreateDefaultCompilerParameters()
        {
            // The result is an optimized in-memory DLL with a randomly numbered name.
            CompilerParameters cParams = new CompilerParameters
                                             {
                                                 GenerateExecutable = false,
                                                 GenerateInMemory = true,
                                                 OutputAssembly = CreateInMemoryAssemblyName(),                                                 
                                                 CompilerOptions = "/optimize"
                                             };
            // Lets the generated code use types from the core node, visual and base types
            // assemblies.
            cParams.ReferencedAssemblies.Add(GetFileName(typeof(INode).Assembly));
            cParams.ReferencedAssemblies.Add(GetFileName(typeof(VisualNode).Assembly));
            cParams.ReferencedAssemblies.Add(GetFileName(typeof(Matrix<int>).Assembly));
          
            return cParams;
        }

        private string GetFileName(Assembly a)
        {
            // CodeBase is a file URI; LocalPath turns it into a plain path for the compiler.
            Uri uri = new Uri(a.GetName().CodeBase);
            return uri.LocalPath;
        }

        /// <summary>
        /// Compiled code is static, so AbstractMethodBase creates no instance port.
        /// </summary>
        protected override bool IsMethodStatic
        {
            get { return true; }
        }

        protected override string ReturnOutPortId
        {
            get { return "result"; }
        }

        protected override Type ReturnType
        {
            get 
            {
                // Null before the first successful compile, so no return port exists then.
                return MethodInfo == null ? null : MethodInfo.ReturnType;
            }
        }

        protected MethodInfo MethodInfo
        {
            get { return (MethodInfo) MethodBase; }
            private set { MethodBase = value; }
        }

        protected override void CheckMethodBase(MethodBase mI)
        {
           
            // Null and constructors are rejected here; all further checks come from
            // ClrTools.CheckMethod, whose message becomes the exception text.
            if (mI == null)
                throw new ArgumentNullException("mI");

            if (!(mI is MethodInfo))
                throw new ArgumentException(Properties.Resources.NCode_CheckMethodBase_ConstructorInsteadOfMethod, "mI");

            string errorMsg;
            if (!ClrTools.CheckMethod((MethodInfo)mI, true, out errorMsg))
                throw new ArgumentException (errorMsg, "mI");
        }

        protected override void InitControlPanel (NodeControlPanelExtension ctrlPanelExt)
        {
            ctrlPanelExt.Control = ControlPanel;

            ctrlPanelExt.Show += CtrlPanelExtShowHandler;
            ctrlPanelExt.Hide += CtrlPanelExtHideHandler;
        }

        private void CtrlPanelExtShowHandler(object sender, EventArgs e)
        {
            // The shared panel follows the node being shown and is released again on hide.
            ControlPanel.Node = this;
        }

        private void CtrlPanelExtHideHandler(object sender, EventArgs e)
        {
            ControlPanel.Node = null;
        }
        
        private void Update()
        {
            var cr = Compile();
            // On failure MethodInfo keeps the previous method, and compiled stays false.
            if (cr.IsSuccess)
            {
                compiled = true;
                MethodInfo = cr.Method;
            }
            else
            {
                MessageBox.Show(cr.ErrorMessage, Properties.Resources.NCode_Update_CompilerError, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
                
        protected override string GetTextLine1()
        {
            return CodeLanguageCaption;
        }

        protected override string GetTextLine2()
        {
            return CodeName;
        }

        protected abstract CodeCompilerResult Compile();

        #endregion

        #region Public Properties
        
        public virtual CodeLanguage CodeLanguage
        {
            get
            {
                return CodeLanguage.Unknown;
            }
        }
        
        public abstract string CodeLanguageCaption
        {
            get;
        }

        public string CodeName
        {
            get
            {
                return fsCodeName;
            }

            set
            {
                fsCodeName = value;
                // Repaints because CodeName is drawn as the second text line.
                SafeRepaintCustomArea();
            }
        }

        public string CodeSource
        {
            get
            {
                return fsCode;
            }

            set
            {
                // Compiles when the text changes, or when the same text has not compiled yet, as
                // after a failed attempt or SetCodeSourceWithoutCompilation.
                if ((fsCode != value) || !compiled)
                {
                    compiled = false;
                    fsCode = value;
                    Update();
                }
            }
        }

        /// <summary>
        /// Stores the text without compiling; the next CodeSource assignment then compiles even if
        /// the text is equal.
        /// </summary>
        protected void SetCodeSourceWithoutCompilation(string codeSource)
        {
            fsCode = codeSource;
            compiled = false;
        }
        
        #endregion

        public override void OnStore(IPropertyWriter pw)
        {
            base.OnStore(pw);
            pw.WriteProperty("codeName", CodeName);
            // An empty or null source is not written, so on restore CodeSource stays null and
            // nothing is compiled.
            if (!string.IsNullOrEmpty(CodeSource))
                pw.WriteProperty("codeSource", CodeSource);
        }

        public override void OnRestore(IPropertyReader pr)
        {
            base.OnRestore(pr);
            
            // A missing name falls back to "Work". The source goes through CodeSource, so it is
            // compiled while loading, and a compile error shows a message box.
            CodeName = pr.ReadPropertyAsString("codeName", "Work");
            if (pr.ContainsProperty("codeSource"))
                CodeSource = pr.ReadPropertyAsString("codeSource", null);
        }
    }
}
