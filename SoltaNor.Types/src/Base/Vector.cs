using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing.Imaging;
using System.Threading.Tasks;

namespace SoltaNor.Types.Base
{
    /// <summary>
    /// One-dimensional container whose indexer and IMDO accessors return defValue outside [0,
    /// length) and ignore out-of-range writes.
    /// </summary>
    [Serializable]
    public class Vector<T> : IVector<T>, IMDO<T>, IEnumerable<T>
    {
        #region Felder / Property / Feldzugriff

        protected readonly int length;
        protected readonly T[] data;
        protected readonly T defValue;

        /// <summary>
        /// Returns the internal array itself, so writes through it change this vector.
        /// </summary>
        public static implicit operator T[](Vector<T> source)
        {
            return source.data;
        }

        public static implicit operator Vector<T>(T[] source)
        {
            return new Vector<T>(source);
        }

        #endregion Felder / Property / Feldzugriff

        #region Konstruktion / Objektinitialisierung / Copy

        /// <summary>
        /// Erstellt eine Vektor anhand des übergebenen Datenarrayes.
        /// </summary>
        /// <param name="data">Das Datenarray, das Vektorinhalt wird. Der Wert null ist nicht erlaubt.</param>
        /// <param name="defValue">Der Wert, der bei lesenden und schreibenden Zugriffen auf ungültige Adressen zurückverwiesen wird.</param>
        /// <exception cref="ArgumentNullException">Wenn das übergebene Datenarray null ist.</exception>
        public Vector(T[] data, T defValue)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            length = data.Length;
            this.data = data;
            this.defValue = defValue;
        }

        public Vector(T[] data)
            : this(data, default(T))
        { }


        public Vector(int length, T defValue)
        {
            if (length < 0)
                throw new ArgumentException("length");
            this.length = length;
            this.defValue = defValue;
            data = new T[length];
        }

        public Vector(int length)
            : this(length, default(T))
        { }


        public override string ToString()
        {
            return string.Format("Vektor {0}", length);
        }

        public T this[int x]
        {
            get
            {
                if (x < 0 || x >= length)
                    return defValue;
                return data[x];
            }
            set
            {
                if (x >= 0 && x < length)
                    data[x] = value;
            }
        }

        /// <summary>
        /// Füllt den gesamten Vektor mit dem übergebenen Wert.
        /// </summary>
        /// <param name="value">Der Wert mit dem der Vektor gefüllt wird.</param>
        public void Fill(T value)
        {
            for (int i = 0; i < length; i++)
                data[i] = value;
        }

        /// <summary>
        /// Kopiert den Vektor.
        /// </summary>
        /// <returns>Die Kopie des Vektors.</returns>
        public Vector<T> Copy()
        {
            return new Vector<T>((T[])data.Clone(), defValue);
        }

        /// <summary>
        /// Erstellt eine neue Zelle anhand einer Zelleneinheit eines Arrays, dessen Inhalt durch Kopie übertragen wird.
        /// </summary>
        /// <param name="x">Die X-Position, die zu kopieren ist.</param>
        public Scalar<T> CopyCell(int x)
        {
            return new Scalar<T>(data[x]);
        }
        #endregion Konstruktion / Objektinitialisierung / Copy

        #region IMDO
        public int DimensionCount
        {
            get { return 1; }
        }

        public int GetSize(int dimension)
        {
            if (dimension == 1)
                return length;
            return 1;
        }

        /// <summary>
        /// With no index the first element is read; out-of-range indices give defValue.
        /// </summary>
        public T GetValue(params int[] addr)
        {
            int i = 0;
            if (addr.Length > 0)
                i = addr[0];
            if (i < 0 || i >= length)
                return defValue;
            return data[i];
        }

        public object GetValueAsObject(params int[] addr)
        {
            return GetValue(addr);
        }

        public void Apply(Func<T, T> transfer)
        {
            if (transfer == null)
                throw new ArgumentNullException("transfer");
            // Elements are transformed in parallel in no set order, so transfer must not rely on
            // order or shared state.
            Parallel.For(0, length, i =>
                {
                    data[i] = transfer(data[i]);
                });
        }
        #endregion IMDO

        #region IVector<T> Member
        public int Length
        {
            get { return length; }
        }

        #endregion IVector<T> Member

        #region RepIL spezifische Funktionen
        /// <summary>
        /// Direct array access; out-of-range indices throw rather than returning defValue.
        /// </summary>
        public T GetValue(int index)
        {
            return data[index];
        }

        public object GetValueAsObject(int index)
        {
            return data[index];
        }
        #endregion RepIL spezifische Funktionen

        #region IVector<T> Member

        public System.Collections.Generic.IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < length; ++i)
                yield return data[i];
        }

        #endregion

        #region IEnumerable Member

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
