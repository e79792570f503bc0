using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Resources;

namespace SoltaNor.Ext.Cockpit.Properties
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
                    var temp = new ResourceManager("SoltaNor.Ext.Cockpit.Properties.Resources", typeof(Resources).Assembly);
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

        /// <summary>
        ///   Looks up a localized string similar to The cockpit does not support elements of type {0}; the element is skipped..
        /// </summary>
        internal static string CockpitBase_CockpitControlNotSupported
        {
            get { return ResourceManager.GetString("CockpitBase_CockpitControlNotSupported", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cockpit element.
        /// </summary>
        internal static string CockpitExtension_DefaultName
        {
            get { return ResourceManager.GetString("CockpitExtension_DefaultName", resourceCulture); }
        }

        internal static Icon ico_Cockpit
        {
            get { return (Icon)ResourceManager.GetObject("ico_Cockpit", resourceCulture); }
        }
    }
}
