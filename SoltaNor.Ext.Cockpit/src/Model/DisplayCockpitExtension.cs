/*
 * Two output extensions that show the value last received by the cockpit. The image display casts
 * that value to an Image and adds a size setting. The text display turns the value into a string
 * through an optional format string and adds a line-count setting. Each subclass lists the base
 * properties first and then its own, so the shared settings always come before the type-specific
 * ones.
 */
using System;
using System.Collections.Generic;

using SoltaNor.Core;
using SoltaNor.Persistence;
using System.Drawing;
using System.Windows.Forms;

using SoltaNor;

namespace SoltaNor.Ext.Cockpit.Model {
    public class ImageDisplayCockpitExtension : CockpitOutputExtension {

        #region Private Members

        /// <summary>
        /// Persisted under "size" as a 32-bit integer, with a default of 128.
        /// </summary>
        private static readonly CockpitProperty<int> sizeProperty =
            new CockpitProperty<int>("size", 128,
                CockpitPersistence.ReadInt32, CockpitPersistence.WriteInt32, 10);

        #endregion

        #region Properties Declarations

        public readonly CockpitPropertyInstance<int> Size = new CockpitPropertyInstance<int>(sizeProperty);

        #endregion

        #region Getters

        public Image Value {
            get {
                // The "as" cast gives null when the last value is null or is not an Image, so
                // callers must handle a missing picture.
                return LastValue as Image;
            }
        }

        #endregion

        /// <summary>
        /// Base properties are listed first and Size last, so the shared settings keep their place
        /// for every output type.
        /// </summary>
        public override IEnumerable<ICockpitPropertyInstance> GetProperties() {
            foreach (ICockpitPropertyInstance p in base.GetProperties()) {
                yield return p;
            }

            yield return Size;
        }
    }

    public class TextDisplayCockpitExtension : CockpitOutputExtension {

        /// <summary>
        /// Because the check below uses IsNullOrEmpty, an empty format string also falls back to
        /// ToString.
        /// </summary>
        private static readonly CockpitProperty<string> formatString =
            new CockpitProperty<string>("format",
                null, // null represents no format string => ToString
                CockpitPersistence.ReadString, CockpitPersistence.WriteString, 10);

        private static readonly CockpitProperty<int> linesProperty =
            new CockpitProperty<int>("lines", 1,
                CockpitPersistence.ReadInt32, CockpitPersistence.WriteInt32, 11);

        #region Properties Declarations

        public readonly CockpitPropertyInstance<string> FormatString =
            new CockpitPropertyInstance<string>(formatString);

        public readonly CockpitPropertyInstance<int> Lines =
            new CockpitPropertyInstance<int>(linesProperty); 

        #endregion

        public override IEnumerable<ICockpitPropertyInstance> GetProperties() {
            foreach (ICockpitPropertyInstance p in base.GetProperties()) {
                yield return p;
            }

            yield return FormatString;
            yield return Lines;
        }

        /// <summary>
        /// For example, format "{0:F1} V" with a last value of 3.14159 gives "3.1 V", or "3,1 V"
        /// under a German UI culture, because the current UI culture is used.
        /// </summary>
        public string StringValue {
            get {
                object v = this.LastValue;

                if (String.IsNullOrEmpty(FormatString.Value)) {
                    // A null value renders as an empty string rather than throwing.
                    return (v == null) ? "" : v.ToString();
                }
                else {
                    try {
                        return String.Format(System.Globalization.CultureInfo.CurrentUICulture, FormatString.Value, v);
                    }
                    catch (Exception e) {
                        return "ERR: " + e.Message;
                    }
                }
            }
        }

    }
}
