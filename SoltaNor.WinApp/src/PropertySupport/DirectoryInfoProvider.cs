/*
 * Lets a property grid show and edit DirectoryInfo values. The provider returns one shared
 * descriptor for DirectoryInfo, and that descriptor supplies a string converter and a modal
 * folder-picker editor. The converter turns typed text into a DirectoryInfo and turns a
 * DirectoryInfo back into its full path. The editor opens a FolderBrowserDialog at the current
 * folder and returns a new DirectoryInfo when the user confirms. Descriptor, converter and editor
 * are static, so a single dialog instance is reused across every edit.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace SoltaNor.WinApp.PropertySupport
{
    class DirectoryInfoProvider : TypeDescriptionProvider
    {
        /// <summary>
        /// Shared by every DirectoryInfo lookup, so the converter and editor it holds are created
        /// only once.
        /// </summary>
        private static readonly Descriptor descriptor = new Descriptor();

        public override ICustomTypeDescriptor GetTypeDescriptor(
            Type objectType, object instance)
        {
            // Only the exact DirectoryInfo type gets the custom descriptor; every other type is
            // handed to the base provider.
            if (objectType == typeof(DirectoryInfo))
            {
                return descriptor;
            }
            return base.GetTypeDescriptor(objectType, instance); 
        }

        internal class Descriptor : System.ComponentModel.CustomTypeDescriptor
        {
            private static readonly Converter converter = new Converter();

            private static readonly Editor editor = new Editor();

            public override TypeConverter GetConverter()
            {
                return converter;
            }

            /// <summary>
            /// Only requests for a UITypeEditor receive the folder picker; other editor base types
            /// get the base result.
            /// </summary>
            public override object GetEditor(Type editorBaseType)
            {
                if (editorBaseType == typeof(System.Drawing.Design.UITypeEditor))
                {
                    return editor; 
                }
                return base.GetEditor(editorBaseType); 
            }
        }

        internal class Editor : System.Drawing.Design.UITypeEditor
        {
            private readonly FolderBrowserDialog fbd;

            /// <summary>
            /// The dialog is kept for the editor's lifetime, so a null value opens it at the
            /// previously selected folder.
            /// </summary>
            public Editor()
            {
                fbd = new FolderBrowserDialog();
                fbd.ShowNewFolderButton = true;
            }

            public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(
                System.ComponentModel.ITypeDescriptorContext context)
            {
                return System.Drawing.Design.UITypeEditorEditStyle.Modal;
            }

            public override object EditValue(
                System.ComponentModel.ITypeDescriptorContext context,
                IServiceProvider provider, object value)
            {
                DirectoryInfo directoryInfo = value as DirectoryInfo;
                if (directoryInfo != null)
                {
                    fbd.SelectedPath = directoryInfo.FullName; 
                }
                // On Cancel the original value is returned unchanged, so the grid records no edit.
                if (fbd.ShowDialog() == DialogResult.OK)
                {
                    return new DirectoryInfo(fbd.SelectedPath); 
                }
                return value; 
            }
        }

        internal class Converter : TypeConverter
        {
            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            {
                if (sourceType == typeof(string))
                {
                    return true; 
                }
                return base.CanConvertFrom(context, sourceType); 
            }

            public override object ConvertFrom(ITypeDescriptorContext context,
                System.Globalization.CultureInfo culture, object value)
            {
                // An empty string converts to null, which clears the property; a relative text
                // such as "data" becomes a DirectoryInfo whose FullName is resolved against the
                // current directory.
                if (value is string)
                {
                    string str = (string)value; 
                    if (str != null && str.Length > 0)
                    {
                        return new DirectoryInfo(str); 
                    }
                    return null; 
                }
                return base.ConvertFrom(context, culture, value); 
            }

            public override object ConvertTo(ITypeDescriptorContext context,
                System.Globalization.CultureInfo culture, object value, Type destinationType)
            {
                // Any DirectoryInfo is returned as its FullName, whatever destinationType was
                // requested.
                if (value is DirectoryInfo)
                {
                    return ((DirectoryInfo)value).FullName; 
                }
                return base.ConvertTo(context, culture, value, destinationType); 
            }
        }
    }
}
