/*
 * Supplies type metadata for FileInfo values so a property grid can show and edit them as paths.
 * GetTypeDescriptor hands out one shared Descriptor for FileInfo, and that Descriptor returns a
 * string converter and a modal editor that opens a save-file dialog. The converter turns a
 * non-empty path string into a FileInfo and a FileInfo back into its full path. The descriptor,
 * converter and editor are static, so every FileInfo edit shares one converter, one editor and one
 * dialog.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Globalization;
using System.Drawing.Design;
using System.Windows.Forms;

namespace SoltaNor.WinApp.PropertySupport
{
    internal class FileInfoProvider : TypeDescriptionProvider
    {
        internal class Descriptor : CustomTypeDescriptor
        {
            /// <summary>
            /// Static, so all FileInfo properties share these two instances through the single
            /// descriptor.
            /// </summary>
            private static readonly Converter converter = new Converter();
            private static readonly Editor editor = new Editor();

            public override TypeConverter GetConverter()
            {
                return converter;
            } 

            public override Object GetEditor(Type editorBaseType)
            {
                if (editorBaseType == typeof(UITypeEditor))
                {
                    return editor;
                }
                return base.GetEditor(editorBaseType);
            }
        }

        internal class Editor : UITypeEditor
        {
            /// <summary>
            /// Created once per editor and reused, so a later edit starts from the dialog state
            /// left by the previous one.
            /// </summary>
            private readonly SaveFileDialog sfd;
            public Editor()
            {
                sfd = new SaveFileDialog();
                sfd.Title = "Datei wählen...";
                // With these checks and the overwrite prompt off, any path can be chosen, whether
                // or not it exists, without a warning.
                sfd.CheckFileExists = false;
                sfd.CheckPathExists = false;
                sfd.OverwritePrompt = false;
            }
            public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
            {
                return UITypeEditorEditStyle.Modal;
            }
            public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
            {
                // When the current value is null or not a FileInfo, InitialDirectory keeps
                // whatever it held before.
                FileInfo fi = value as FileInfo;
                if (fi != null)
                {
                    sfd.InitialDirectory = fi.Directory.FullName;
                }
                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    return new FileInfo(sfd.FileName);
                }
                // A cancelled dialog returns the original value, so the property stays unchanged.
                return value;
            }
        }

        internal class Converter : TypeConverter
        {
            public override Boolean CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            {
                if (sourceType == typeof(String))
                {
                    return true;
                }
                return base.CanConvertFrom(context, sourceType);
            }

            public override Object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, Object value)
            {
                if (value is String)
                {
                    String path = (String)value;
                    // An empty string converts to null, so clearing the text in the grid clears
                    // the property.
                    if (path.Length > 0)
                    {
                        return new FileInfo(path);
                    }
                    return null;
                }
                return base.ConvertFrom(context, culture, value);
            }

            public override Object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, Object value, Type destinationType)
            {
                // Other values fall through to the base converter.
                if (value is FileInfo)
                {
                    return ((FileInfo)value).FullName;
                }
                return base.ConvertTo(context, culture, value, destinationType);
            }
        }

        private static readonly Descriptor descriptor = new Descriptor();

        public override ICustomTypeDescriptor GetTypeDescriptor(Type objectType, Object instance)
        {
            // Other types get the base provider's descriptor.
            if (objectType == typeof(FileInfo))
            {
                return descriptor;
            }
            return base.GetTypeDescriptor(objectType, instance);
        }
    }
}
