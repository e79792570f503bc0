using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace SoltaNor.Model
{
    static class IdentificationHelper
    {
        static readonly Regex suffixPattern = new Regex("_[0-9]+$");

        public static bool IsUnique<T>(T item, ICollection<T> collection) where T : class, IIdentifiable
        {
            if (collection == null) throw new ArgumentNullException("collection");

            foreach (T element in collection)
                if (!ReferenceEquals(element, item))
                {
                    // A clash on either the name or the id makes the item not unique. The item
                    // itself is skipped by reference.
                    if ((element.Name == item.Name) || (element.Id == item.Id))
                        return false;
                }
            return true;
        }

        /// <summary>
        /// Checks whether the specified name is unique in the collection.
        /// </summary>
        public static bool IsUniqueName<T>(string name, ICollection<T> collection) where T : IIdentifiable
        {
            if (collection == null) throw new ArgumentNullException("collection");
            foreach (var element in collection)
                if (element.Name == name)
                    return false;
            return true;
        }
        /// <summary>
        /// Checks whether the name is allowed for the specified id.
        /// </summary>
        /// <returns>False if the name ends with a numeric suffix that is not equal to the id, otherwise true.</returns>
        public static bool IsNameAllowed(string name, int id)
        {
            if (suffixPattern.IsMatch(name))
            {
                int index = name.LastIndexOf('_') + 1;
                string number = name.Substring(index);
                int nameId;
                // A suffix too long for int fails to parse, and then the name is allowed.
                if (int.TryParse(number, out nameId))
                {
                    if (nameId != id) return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Gives the item an unique name. If its current name is not unique, _xxxx gets appended (x = number).
        /// </summary>
        public static void MakeNameUniqueWithId(IIdentifiable item)
        {
            string oldName = item.Name;
            if (suffixPattern.IsMatch(oldName))
            {
                int index = oldName.LastIndexOf('_') + 1;
                string number = oldName.Substring(index);
                int nameId;
                if (int.TryParse(number, out nameId))
                {
                    // An existing numeric suffix is replaced by the id. For example, "Add_12" with
                    // Id 7 becomes "Add_0007".
                    item.Name = oldName.Substring(0, index) + item.Id.ToString("0000");
                    return;
                }
            }
            // For example, "Add" with Id 42 becomes "Add_0042". Ids above 9999 print all of their
            // digits.
            item.Name = oldName + "_" + item.Id.ToString("0000");
        }
    }
}
