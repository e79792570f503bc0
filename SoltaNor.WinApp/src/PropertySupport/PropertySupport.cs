using System;
using System.IO;
using System.ComponentModel;
using SoltaNor.Core;

namespace SoltaNor.WinApp.PropertySupport
{
    static class PropertySupport
    {
        /// <summary>
        /// Fügt den verschiedensten CLR-Typen einen TypeConverter hinzu, welche dem 
        /// PropertyGrid beibrinen, wie sie dargestellt werden sollen.
        /// </summary>
        public static void Initialize()
        {
            // Registering the provider makes every FileInfo property in the grid use the converter
            // and the file dialog.
            try
            {
                TypeDescriptor.AddProvider(new FileInfoProvider(), typeof(FileInfo));
                TypeDescriptor.AddProvider(new DirectoryInfoProvider(), typeof(DirectoryInfo));
            }
            catch (Exception e)
            {
                // A failure is only traced, so the application still starts with default FileInfo
                // display.
                CoreTrace.Warning(0, "Property support deactivated.", e);
            }
        }
    }
}
