/*
 * A property category whose display text is read from the resources under "DNCategory_" plus the
 * enum member's name, falling back to the base attribute's own category text when no such resource
 * exists.
 */
using System;
using System.Text;
using System.ComponentModel;

namespace SoltaNor.WinApp.PropertyWrapper
{
    class DNCategoryAttribute : CategoryAttribute
    {
        private readonly DNCategoryTyp typ;

        public DNCategoryAttribute(DNCategoryTyp typ)
        {
            this.typ = typ;
        }

        protected override string GetLocalizedString(string value)
        {
            // Example: DNCategoryTyp.User gives the resource key "DNCategory_User".
            string name = Enum.GetName(typeof(DNCategoryTyp), typ);
            string rscName = "DNCategory_" + name;
            string result = Properties.Resources.ResourceManager.GetString(rscName);
            return result ?? value;
        }
    }
}
