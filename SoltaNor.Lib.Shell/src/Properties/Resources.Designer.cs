namespace SoltaNor.Lib.Shell.Properties {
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
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SoltaNor.Lib.Shell.Properties.Resources", typeof(Resources).Assembly);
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
        ///   Looks up a localized string similar to Command parameters.
        /// </summary>
        internal static string CommandParameterConfigDialog_Text {
            get {
                return ResourceManager.GetString("CommandParameterConfigDialog_Text", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to PowerShell.
        /// </summary>
        internal static string Group_PowerShell {
            get {
                return ResourceManager.GetString("Group_PowerShell", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No PowerShell runtime is registered: commands can not be listed or run..
        /// </summary>
        internal static string NCommandControl_NoPowerShellRuntime {
            get {
                return ResourceManager.GetString("NCommandControl_NoPowerShellRuntime", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No PowerShell runtime.
        /// </summary>
        internal static string NCommandControl_NoPowerShellRuntime_Caption {
            get {
                return ResourceManager.GetString("NCommandControl_NoPowerShellRuntime_Caption", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to (no command).
        /// </summary>
        internal static string NCommand_BuildCaption_Empty {
            get {
                return ResourceManager.GetString("NCommand_BuildCaption_Empty", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Command.
        /// </summary>
        internal static string NCommand_Caption {
            get {
                return ResourceManager.GetString("NCommand_Caption", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Runs a PowerShell cmdlet, function or script; its parameters become in-ports and its results go to the output port..
        /// </summary>
        internal static string NCommand_Description {
            get {
                return ResourceManager.GetString("NCommand_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The command {0} ended with an error..
        /// </summary>
        internal static string NCommand_Work_CommandExecutionError {
            get {
                return ResourceManager.GetString("NCommand_Work_CommandExecutionError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap img_Commandlet {
            get {
                object obj = ResourceManager.GetObject("img_Commandlet", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap img_Function {
            get {
                object obj = ResourceManager.GetObject("img_Function", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap img_Script {
            get {
                object obj = ResourceManager.GetObject("img_Script", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
