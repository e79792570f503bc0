using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SoltaNor.Types.Base
{
    /// <summary>
    /// Eine Tupel-Struktur mit zum Beispiel Namen ("R", "G", "B") aufgetrennt. Das hat den Vorteil, dass die komplexen Datenstrukturen als Paket nach außen gereicht werden können und intern trotzdem Referenzweise auf einzelne Elemente zugegriffen werden kann.
    /// </summary>
    [Serializable]
    public class Tupel<T> : IEnumerable<T>
    {
        /// <summary>
        /// If a key appears twice, the later value wins, because the indexer overwrites it.
        /// </summary>
        public Tupel(params KeyValuePair<string, T>[] elements)
        {
            foreach (var keyValuePair in elements)
            {
                this.elements[keyValuePair.Key] = keyValuePair.Value;
            }
        }

        private readonly Dictionary<string, T> elements = new Dictionary<string, T>();

        public override string ToString()
        {
            // Only the first three entries are shown, to keep the string short; their order
            // follows the dictionary.
            var items = elements.Keys.Take(3).Select(key => string.Format("{0}: {1}", key, elements[key]));
            var suffix = elements.Count > 3 ? ", ..." : "";

            return string.Format("({0}{1})", string.Join(", ", items), suffix);
        }

        public T this[string key]
        {
            get { return elements[key]; }
            // Setting a new key adds a channel, which is how ARGBImage16 adds "A" to the RGB
            // entries.
            set { elements[key] = value; }
        }

        #region IEnumerable<T> Member

        public IEnumerator<T> GetEnumerator()
        {
            // Enumeration yields values only, in dictionary order, so channel names are not
            // reported.
            return elements.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return elements.Values.GetEnumerator();
        }

        #endregion
    }
}
