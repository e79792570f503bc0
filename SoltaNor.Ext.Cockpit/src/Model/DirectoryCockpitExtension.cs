/*
 * Keeps a directory as the cockpit input value and stores it as its full path; restore turns a
 * non-null path back into a DirectoryInfo through UpdateValue.
 */
using System.IO;

namespace SoltaNor.Ext.Cockpit.Model
{
    /// <summary>
    /// DirectoryInfo input cockpit extension.
    /// </summary>
    public class DirectoryCockpitExtension : TypedCockpitInputExtension<DirectoryInfo>
    {
        public override void OnStore(Persistence.IPropertyWriter pw)
        {
            base.OnStore(pw);

            // A null value writes no entry, so restore leaves the value unchanged.
            if (this.Value != null)
                pw.WriteProperty("value", this.Value.FullName);
        }

        public override void OnRestore(Persistence.IPropertyReader pr)
        {
            base.OnRestore(pr);

            if (pr.ContainsProperty("value"))
            {
                string dName = pr.ReadPropertyAsString("value", null);
                if (dName != null)
                {
                    this.UpdateValue(new DirectoryInfo(dName));
                }
            }
        }
    }
}
