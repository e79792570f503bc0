/*
 * Input extension whose value is a FileInfo chosen through a file dialog. It adds four dialog
 * settings: open or save mode, filter, default extension and title. On save it writes the file's
 * full path under "value" after the base state. On restore it rebuilds a FileInfo from that path,
 * again after the base state. A file is stored only when one is set, so restoring a cockpit saved
 * with no file leaves the current value unchanged.
 */
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;

using SoltaNor.Core;
using SoltaNor.Persistence;
using System.Drawing.Design;

using PropertyGrid = System.Windows.Forms.PropertyGrid;

namespace SoltaNor.Ext.Cockpit.Model {
    public class FileCockpitExtension : TypedCockpitInputExtension<FileInfo> {

        private static readonly CockpitProperty<FileBrowseType> browseTypeProperty =
            new CockpitProperty<FileBrowseType>("browseType", FileBrowseType.Open,
                CockpitPersistence.ReadEnum<FileBrowseType>,
                CockpitPersistence.WriteEnum<FileBrowseType>, 10);

        /// <summary>
        /// The default is a single description|pattern pair in the Windows Forms dialog filter
        /// format, matching every file.
        /// </summary>
        private static readonly CockpitProperty<string> filterProperty =
            new CockpitProperty<string>("filter",
                "Alle Dateien (*.*)|*.*",
                CockpitPersistence.ReadString, CockpitPersistence.WriteString, 11);

        /// <summary>
        /// Defaults to an empty string.
        /// </summary>
        private static readonly CockpitProperty<string> defaultExtProperty =
            new CockpitProperty<string>("defaultExt",
                "", 
                CockpitPersistence.ReadString, CockpitPersistence.WriteString, 12);

        private static readonly CockpitProperty<string> titleProperty =
            new CockpitProperty<string>("title",
                "Datei auswählen...",
                CockpitPersistence.ReadString, CockpitPersistence.WriteString, 12);

        #region Properties Declarations

        public readonly CockpitPropertyInstance<FileBrowseType>
            BrowseType = new CockpitPropertyInstance<FileBrowseType>(browseTypeProperty);

        public readonly CockpitPropertyInstance<string>
            Filter = new CockpitPropertyInstance<string>(filterProperty);

        public readonly CockpitPropertyInstance<string>
            DefaultExt = new CockpitPropertyInstance<string>(defaultExtProperty);

        public readonly CockpitPropertyInstance<string>
            Title = new CockpitPropertyInstance<string>(titleProperty);

        #endregion

        /// <summary>
        /// Order: base properties, then browse type, filter, default extension and title.
        /// </summary>
        public override IEnumerable<ICockpitPropertyInstance> GetProperties() {
            foreach (ICockpitPropertyInstance p in base.GetProperties()) {
                yield return p;
            }

            yield return BrowseType;
            yield return Filter;
            yield return DefaultExt;
            yield return Title;
        }

        /// <summary>
        /// Only the path string is written, not the FileInfo object. With no file set, no "value"
        /// key is written at all.
        /// </summary>
        public override void OnStore(SoltaNor.Persistence.IPropertyWriter pw) {
            base.OnStore(pw);

            if (Value != null) {
                pw.WriteProperty("value", Value.FullName);
            }
        }

        /// <summary>
        /// The base state is restored first. A missing key or a null string leaves the value as it
        /// was. Unlike the numeric and string extensions, no OnValuePublishing call follows the
        /// update here.
        /// </summary>
        public override void OnRestore(SoltaNor.Persistence.IPropertyReader pr) {
            base.OnRestore(pr);

            if (pr.ContainsProperty("value")) {
                string value = pr.ReadPropertyAsString("value", null);
                if (value != null) {
                    UpdateValue(new FileInfo(value));
                }
            }
        }
    }
}
