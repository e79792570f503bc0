using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace SoltaNor.Ext.Gui.Properties
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [DebuggerNonUserCode]
    internal class Resources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (ReferenceEquals(resourceMan, null))
                {
                    var temp = new ResourceManager("SoltaNor.Ext.Gui.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string CommandLoader_EmptyFunctionDescriptionInExtension
        {
            get { return ResourceManager.GetString("CommandLoader_EmptyFunctionDescriptionInExtension", resourceCulture); }
        }

        internal static string CommandLoader_EmptyMethodDescriptonInExtension
        {
            get { return ResourceManager.GetString("CommandLoader_EmptyMethodDescriptonInExtension", resourceCulture); }
        }

        internal static string CommandLoader_ErrorWhileLoadingExtensionIcon
        {
            get { return ResourceManager.GetString("CommandLoader_ErrorWhileLoadingExtensionIcon", resourceCulture); }
        }

        internal static string CommandLoader_ExtensionsDiscovered
        {
            get { return ResourceManager.GetString("CommandLoader_ExtensionsDiscovered", resourceCulture); }
        }

        internal static string CommandLoader_ExtensionsScriptNotFound
        {
            get { return ResourceManager.GetString("CommandLoader_ExtensionsScriptNotFound", resourceCulture); }
        }

        internal static string CommandLoader_ExtensionValidationError
        {
            get { return ResourceManager.GetString("CommandLoader_ExtensionValidationError", resourceCulture); }
        }

        internal static string CommandLoader_ExtensionValidationWarning
        {
            get { return ResourceManager.GetString("CommandLoader_ExtensionValidationWarning", resourceCulture); }
        }

        internal static string CommandLoader_NoExtensionsDiscovered
        {
            get { return ResourceManager.GetString("CommandLoader_NoExtensionsDiscovered", resourceCulture); }
        }

        internal static string CommandLoader_ScriptLibrariesForExtensionsLoaded
        {
            get { return ResourceManager.GetString("CommandLoader_ScriptLibrariesForExtensionsLoaded", resourceCulture); }
        }

        internal static string CommandLoader_StartExtensionDiscovery
        {
            get { return ResourceManager.GetString("CommandLoader_StartExtensionDiscovery", resourceCulture); }
        }

        internal static string CommandLoader_StaticMethodForExtensionNotFound
        {
            get { return ResourceManager.GetString("CommandLoader_StaticMethodForExtensionNotFound", resourceCulture); }
        }

        internal static string CommandLoader_TypeForExtensionNotFound
        {
            get { return ResourceManager.GetString("CommandLoader_TypeForExtensionNotFound", resourceCulture); }
        }

        internal static string SchemaScriptCommand
        {
            get { return ResourceManager.GetString("SchemaScriptCommand", resourceCulture); }
        }
    }
}
