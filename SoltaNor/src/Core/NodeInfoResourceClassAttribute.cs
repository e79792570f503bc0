using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Threading;
namespace SoltaNor.Core
{

    /// <summary>
    /// This attribute enables resource string access to node infos for a whole assembly.
    /// The prefered usage is to add such a line to the global assemblyinfo.cs:
    /// <code>[assembly: NodeInfoResourceClass(typeof(Resources))]</code>
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
    public class NodeInfoResourceClassAttribute : Attribute
    {
        readonly PropertyInfo managerProp;
        readonly PropertyInfo cultureProp;

        public NodeInfoResourceClassAttribute(Type resourceClass)
        {
            if (resourceClass == null) throw new ArgumentNullException("resourceClass");
            // Non-public members are included because strongly typed resource classes usually
            // expose ResourceManager and Culture as internal static properties.
            managerProp = resourceClass.GetProperty("ResourceManager", BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);
            cultureProp = resourceClass.GetProperty("Culture", BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);
        }

        /// <summary>
        /// Gets the referenced resource manager.
        /// </summary>
        public ResourceManager ResourceManager
        {
            get { return (ResourceManager) managerProp.GetValue(null, new object[0]); }
        }

        /// <summary>
        /// Gets the referenced culture.
        /// </summary>
        public CultureInfo Culture
        {
            get { return (CultureInfo) cultureProp.GetValue(null, new object[0]); }
        }

        public NodeInfoAttribute GetNodeInfo(Type nodeType, string groupName)
        {
            ResourceManager rm = ResourceManager;
            // The thread's UI culture is used here, not the Culture property above.
            CultureInfo ci = Thread.CurrentThread.CurrentUICulture;
            // Type.Name has no namespace, so node types with the same name in one assembly share
            // their resource keys.
            string baseName = nodeType.Name;
            // Keys, e.g. for type AddNode in group "Math": "AddNode_Caption", "Group_Math",
            // "AddNode_Description". A missing caption shows "##" followed by the name.
            string caption = rm.GetString(baseName + "_Caption", ci) ?? "##" + baseName;
            string groupCaption = rm.GetString("Group_" + groupName, ci) ?? "##" + groupName;
            string description = rm.GetString(baseName + "_Description", ci) ?? "Description not found.";
            return new NodeInfoAttribute(caption, groupCaption, description);
        }
    }
}
