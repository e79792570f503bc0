using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing.Imaging;

namespace SoltaNor.Types.Base
{
    /// <summary>
    /// Three-dimensional container indexed [x, y, z] whose indexer and IMDO accessors return
    /// defValue outside the bounds and ignore writes there.
    /// </summary>
    [Serializable]
    public class Matrix3D<T> : IMatrix3D<T>, IMDO<T>, IEnumerable<IMatrix<T>>
    {
        #region Felder / Property / Feldzugriff

        protected readonly int width;
        protected readonly int height;
        protected readonly int depth;
        protected readonly T[,,] data;
        protected readonly T defValue;

        /// <summary>
        /// Exposes the internal array itself, so writes through it change this matrix.
        /// </summary>
        public static implicit operator T[, ,](Matrix3D<T> source)
        {
            return source.data;
        }

        public static implicit operator Matrix3D<T>(T[, ,] source)
        {
            return new Matrix3D<T>(source);
        }

        #endregion Felder / Property / Feldzugriff

        #region Konstruktion / Objektinitialisierung / Copy
        /// <summary>
        /// Erstellt eine Matrix anhand des übergebenen Datenarrayes.
        /// </summary>
        /// <param name="data">Das Datenarray, das Matrixinhalt wird. Der Wert null ist nicht erlaubt.</param>
        /// <param name="defValue">Der Wert, der bei lesenden und schreibenden Zugriffen auf ungültige Adressen zurückverwiesen wird.</param>
        /// <exception cref="ArgumentNullException">Wenn das übergebene Datenarray null ist.</exception>
        public Matrix3D(T[, ,] data, T defValue)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            width = data.GetLength(0);
            height = data.GetLength(1);
            depth = data.GetLength(2);
            this.data = data;
            this.defValue = defValue;
        }

        public Matrix3D(T[, ,] data)
            : this(data, default(T))
        { }

        /// <summary>
        /// Negative sizes make the array allocation throw.
        /// </summary>
        public Matrix3D(int width, int height, int depth, T defValue)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.defValue = defValue;
            data = new T[width, height, depth];
        }

        public Matrix3D(int width, int height, int depth)
            : this(width, height, depth, default(T))
        { }

        public override string ToString()
        {
            return string.Format("3D-Matrix {0}x{1}x{2}", width, height, depth);
        }


        /// <summary>
        /// Out-of-range reads give defValue; out-of-range writes are dropped silently.
        /// </summary>
        public T this[int x, int y, int z]
        {
            get
            {
                if (x < 0 || x >= width || y < 0 || y >= height || z < 0 || z >= depth)
                    return defValue;
                return data[x, y, z];
            }
            set
            {
                if (x >= 0 && x < width && y >= 0 && y < height && z >= 0 && z < depth)
                    data[x, y, z] = value;
            }
        }

        /// <summary>
        /// Füllt die gesamte Matrix mit dem übergebenen Wert.
        /// </summary>
        /// <param name="value">Der Wert mit dem die Matrix gefüllt wird.</param>
        public void Fill(T value)
        {
            for (int z = 0; z < depth; z++)
            {
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                        data[x, y, z] = value;
                }
            }
        }

        /// <summary>
        /// Kopiert die Matrix.
        /// </summary>
        public Matrix3D<T> Copy()
        {
            // Clone copies the array elements; for reference types the referenced objects are
            // shared.
            return new Matrix3D<T>((T[, ,])data.Clone(), defValue);
        }


        /// <summary>
        /// Erstellt eine neue X,Y-Matrix anhand der Matrix, deren Inhalt durch Kopie übertragen wird.
        /// </summary>
        /// <param name="z">Die Z-Schicht, die zu kopieren ist.</param>
        public Matrix<T> CopyXYMatrix(int z)
        {
            // The slice methods index data directly, so an out-of-range layer throws instead of
            // returning defValue.
            T[,] matrix = new T[width, height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                    matrix[x, y] = data[x, y, z];
            }
            return new Matrix<T>(matrix, defValue);
        }

        /// <summary>
        /// Erstellt eine neue X,Z-Matrix anhand der Matrix, deren Inhalt durch Kopie übertragen wird.
        /// </summary>
        /// <param name="y">Die Y-Schicht, die zu kopieren ist.</param>
        public Matrix<T> CopyXZMatrix(int y)
        {
            T[,] matrix = new T[width, depth];
            for (int z = 0; z < depth; z++)
            {
                for (int x = 0; x < width; x++)
                    matrix[x, z] = data[x, y, z];
            }
            return new Matrix<T>(matrix, defValue);
        }

        /// <summary>
        /// Erstellt eine neue Y,Z-Matrix anhand der Matrix, deren Inhalt durch Kopie übertragen wird.
        /// </summary>
        /// <param name="x">Die X-Schicht, die zu kopieren ist.</param>
        public Matrix<T> CopyYZMatrix(int x)
        {
            T[,] matrix = new T[height, depth];
            for (int z = 0; z < depth; z++)
            {
                for (int y = 0; y < height; y++)
                    matrix[y, z] = data[x, y, z];
            }
            return new Matrix<T>(matrix, defValue);
        }

        /// <summary>
        /// Erstellt einen neuen Z-Vektor anhand von Z-Achsendaten, dessen Inhalt durch Kopie übertragen wird.
        /// </summary>
        /// <param name="x">Die X-Position, die zu kopieren ist.</param>
        /// <param name="y">Die Y-Position, die zu kopieren ist.</param>
        public Vector<T> CopyZVector(int x, int y)
        {
            T[] raw = new T[depth];
            for (int z = 0; z < depth; z++)
                raw[z] = data[x, y, z];
            return new Vector<T>(raw, defValue);
        }

        /// <summary>
        /// Erstellt einen neuen Y-Vektor anhand von Y-Achsendaten, dessen Inhalt durch Kopie übertragen wird.
        /// </summary>
        /// <param name="x">Die X-Position, die zu kopieren ist.</param>
        /// <param name="z">Die Z-Position, die zu kopieren ist.</param>
        public Vector<T> CopyYVector(int x, int z)
        {
            T[] raw = new T[height];
            for (int y = 0; y < height; y++)
                raw[y] = data[x, y, z];
            return new Vector<T>(raw, defValue);
        }

        /// <summary>
        /// Erstellt einen neuen X-Vektor anhand von X-Achsendaten, dessen Inhalt durch Kopie übertragen wird.
        /// </summary>
        /// <param name="y">Die Y-Position, die zu kopieren ist.</param>
        /// <param name="z">Die Z-Position, die zu kopieren ist.</param>
        public Vector<T> CopyXVector(int y, int z)
        {
            T[] vector = new T[width];
            for (int x = 0; x < width; x++)
                vector[x] = data[x, y, z];
            return new Vector<T>(vector, defValue);
        }

        /// <summary>
        /// Erstellt eine neue Zelle anhand einer Zelleneinheit einer Matrix, deren Inhalt durch Kopie übertragen wird.
        /// </summary>
        /// <param name="x">Die X-Position, die zu kopieren ist.</param>
        /// <param name="y">Die Y-Position, die zu kopieren ist.</param>
        /// <param name="z">Die Z-Position, die zu kopieren ist.</param>
        public Scalar<T> CopyCell(int x, int y, int z)
        {
            return new Scalar<T>(data[x, y, z]);
        }
        #endregion Konstruktion / Objektinitialisierung / Copy

        #region IMDO
        public int DimensionCount
        {
            get { return 3; }
        }

        /// <summary>
        /// Dimensions are numbered 1 = x, 2 = y, 3 = z; any other number reports size 1.
        /// </summary>
        public int GetSize(int dimension)
        {
            switch (dimension)
            {
                case 1: return width;
                case 2: return height;
                case 3: return depth;
                default: return 1;
            }
        }

        /// <summary>
        /// Missing trailing indices are taken as 0, so GetValue() reads cell (0, 0, 0).
        /// </summary>
        public T GetValue(params int[] addr)
        {
            int x = 0;
            int y = 0;
            int z = 0;
            if (addr.Length > 0)
                x = addr[0];
            if (addr.Length > 1)
                y = addr[1];
            if (addr.Length > 2)
                z = addr[2];
            if (x < 0 || x >= width || y < 0 || y >= height || z < 0 || z >= depth)
                return defValue;
            return data[x, y, z];
        }

        public object GetValueAsObject(params int[] addr)
        {
            return GetValue(addr);
        }

        /// <summary>
        /// Only the null check runs here; the cells are left unchanged.
        /// </summary>
        public void Apply(Func<T, T> transfer)
        {
            if (transfer == null)
                throw new ArgumentNullException("transfer");
        }
        #endregion IMDO

        #region RepIL spezifische Funktionen
        /// <summary>
        /// No bounds handling here; out-of-range indices throw, unlike the indexer.
        /// </summary>
        public T GetValue(int x, int y, int z)
        {
            return data[x, y, z];
        }

        public object GetValueAsObject(int x, int y, int z)
        {
            return data[x, y, z];
        }
        #endregion RepIL spezifische Funktionen

        #region IMatrix3D<T> Member
        /// <summary>
        /// Breite der Matrix in Pixeln.
        /// </summary>
        public int Width
        {
            get { return width; }
        }

        /// <summary>
        /// Höhe der Matrix in Pixeln.
        /// </summary>
        public int Height
        {
            get { return height; }
        }

        /// <summary>
        /// Tiefe der Matrix in Pixeln.
        /// </summary>
        public int Depth
        {
            get { return depth; }
        }
        #endregion

        #region IEnumerable<IMatrix<T>> Member

        /// <summary>
        /// Yields a fresh copy of each z layer, so changes to the yielded matrices do not reach
        /// this one.
        /// </summary>
        public System.Collections.Generic.IEnumerator<IMatrix<T>> GetEnumerator()
        {
            for (int z = 0; z < depth; ++z)
                yield return CopyXYMatrix(z);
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
