/*
 * Lets a property grid show and edit FileInfo values. The provider returns one shared descriptor
 * for FileInfo, and that descriptor supplies a string converter and a modal file-open editor. The
 * converter turns text into a FileInfo and turns a FileInfo back into its full path. The editor
 * preselects the current file, and it accepts a choice only when the dialog returns OK and the
 * chosen file can be opened. Descriptor, converter and editor are static, so one OpenFileDialog is
 * reused for all edits and keeps its last file name.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Drawing.Design;

namespace SoltaNor.WinApp.PropertySupport
{
    class FileInfoProvider : TypeDescriptionProvider
    {
        /// <summary>
        /// Shared by every FileInfo lookup; types other than FileInfo go to the base provider.
        /// </summary>
        private static readonly Descriptor descriptor = new Descriptor();

        public override ICustomTypeDescriptor GetTypeDescriptor(
            Type objectType, object instance)
        {            
            if (objectType == typeof(FileInfo))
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
            /// Only a UITypeEditor request gets the file picker; other editor kinds use the base
            /// result.
            /// </summary>
            public override object GetEditor(Type editorBaseType)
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
            private readonly OpenFileDialog openFileDialog;

            public Editor()
            {
                openFileDialog = new OpenFileDialog();
            }

            public override UITypeEditorEditStyle GetEditStyle(
                ITypeDescriptorContext context)
            {
                return UITypeEditorEditStyle.Modal; 
            }

            public override System.Object EditValue(
                ITypeDescriptorContext context,
                IServiceProvider provider,
                Object value)
            {
                FileInfo info = value as FileInfo; 
                // With a null or non-FileInfo value the dialog keeps the file name from its
                // previous use.
                if (info != null)
                {
                    openFileDialog.FileName = info.FullName; 
                }
                Stream s; 
                // A file is accepted only when OK is pressed and OpenFile yields a stream; the &&
                // order means OpenFile is never called after Cancel.
                if (openFileDialog.ShowDialog() == DialogResult.OK
                    && (s = openFileDialog.OpenFile()) != null)
                {
                    // The stream is closed right away because only the path is kept, not the open
                    // file.
                    s.Close(); 
                    return new FileInfo(openFileDialog.FileName); 
                }
                // Cancel leaves the previous value in place, so the grid sees no change.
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
                if (value is string)
                {
                    string str = (string)value;
                    // An empty string gives null, which clears the property; any other text
                    // becomes a FileInfo, with a relative name resolved against the current
                    // directory.
                    if (str != null && str.Length > 0)
                    {
                        return new FileInfo(str);
                    }
                    else
                    {
                        return null; 
                    }
                }
                return base.ConvertFrom(context, culture, value); 
            }

            public override object ConvertTo(ITypeDescriptorContext context,
                System.Globalization.CultureInfo culture, object value, Type destinationType)
            {
                // A FileInfo is always shown as its FullName, whatever destinationType is asked
                // for.
                if (value is FileInfo)
                {
                    return ((FileInfo)value).FullName; 
                }
                return base.ConvertTo(context, culture, value, destinationType); 
            }

        }
    }
}
