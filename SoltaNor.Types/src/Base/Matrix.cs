using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SoltaNor.Types.Base
{
	/// <summary>
	/// Stellt eine zweidimensionale Matrix dar, die von links oben nach
	/// rechts unten indiziert wird.
	/// </summary>
	/// <remarks>
	/// Die Konstruktoren, die ein bestehendes Feld erhalten, kopieren dessen
	/// Inhalt nicht, sondern verwenden es direkt.
	/// </remarks>
	/// <typeparam name="T">Der Elementtyp der Matrix.</typeparam>
	[Serializable]
	public class Matrix<T> : IMatrix<T>, IMDO<T>, IEnumerable<Vector<T>>
	{
		#region implict-conversion

		/// <summary>
		/// Returns the internal array itself, so writes made through it change this matrix.
		/// </summary>
		public static implicit operator T[,](Matrix<T> source)
		{
			return source == null ? null : source.data;
		}

		public static implicit operator Matrix<T>(T[,] source)
		{
			// Wraps the array without copying it and uses default(T) as the value for out-of-range
			// reads.
			return source == null ? null : new Matrix<T>(source);
		}

		#endregion implict-conversion

		#region fields

		protected readonly int width, height;
		protected readonly T[,] data;
		protected readonly T defValue;

		#endregion fields

		#region construction

		/// <summary>
		/// Erstellt eine Matrix auf T[,].
		/// </summary>
		/// <param name="data">Das T[,], auf dem die Matrix basieren soll.</param>
		/// <param name="defValue">Der Standardwert der Matrix.</param>
		public Matrix(T[,] data, T defValue)
		{
			if (data == null)
				throw new ArgumentNullException("data");

			// The first dimension is the width and the second is the height.
			width = data.GetLength(0);
			height = data.GetLength(1);
			// A width of zero makes the height zero as well, so a [0, n] array reports 0x0.
			if (width == 0)
				height = 0;

			this.data = data;
			this.defValue = defValue;
		}

		/// <summary>
		/// Erstellt eine Matrix auf T[,].
		/// </summary>
		/// <param name="data">Das T[,], auf dem die Matrix basieren soll.</param>
		public Matrix(T[,] data)
			: this(data, default(T))
		{ }

		/// <summary>
		/// Erstellt eine Matrix einer Breite und Höhe.
		/// </summary>
		/// <param name="width">Die Breite der Matrix.</param>
		/// <param name="height">Die Höhe der Matrix.</param>
		/// <param name="defValue">Der Standardwert der Matrix.</param>
		public Matrix(int width, int height, T defValue)
		{
			if (width < 0)
				throw new ArgumentException("width");

			if (height < 0)
				throw new ArgumentException("height");

			#region Initialization

			this.width = width;
			this.height = height;
			this.defValue = defValue;

			#endregion Initialization

			// Every element starts as default(T), not as defValue; defValue is returned only for
			// reads outside the bounds.
			data = new T[width, height];
		}

		/// <summary>
		/// Erstellt eine Matrix einer Breite und Höhe.
		/// </summary>
		/// <param name="width">Die Breite der Matrix.</param>
		/// <param name="height">Die Höhe der Matrix.</param>
		public Matrix(int width, int height)
			: this(width, height, default(T))
		{ }

		/// <summary>
		/// Erstellt eine Matrix einer Breite und Höhe, die mit den Werten des Generators gefüllt ist.
		/// </summary>
		/// <param name="width">Die Breite der Matrix.</param>
		/// <param name="height">Die Höhe der Matrix.</param>
		/// <param name="generator">Eine Funktion zur Belegung der Matrix.</param>
		public Matrix(int width, int height, Func<int, int, T> generator)
			: this(width, height, default(T))
		{
			// The generator runs in parallel, once per cell, in no fixed order.
			this.FillIndexed(generator);
		}

		#endregion construction

        public override string ToString()
		{
			return string.Format("Matrix {0}x{1}", width, height);
        }

        #region IMatrix Implementation

        /// <summary>
        /// Die Breite der Matrix.
        /// </summary>
        public int Width
        {
            get { return width; }
        }

        /// <summary>
        /// Die Höhe der Matrix.
        /// </summary>
        public int Height
        {
            get { return height; }
        }

        /// <summary>
		/// Liefert ein Element in der Matrix.
		/// </summary>
		/// <param name="x">Die x-Koordinate des Elementes.</param>
		/// <param name="y">Die y-Koordinate des Elementes.</param>
		/// <returns>Das Element an der Position (<paramref name="x"/>, <paramref name="y"/>) in der Matrix.</returns>
		public T this[int x, int y]
		{
			get
			{
				// Reads outside the bounds return defValue and writes outside the bounds are
				// ignored, so edge filters can read neighbours without checking the bounds.
				if (x >= 0 && x < width &&
					y >= 0 && y < height)
					return data[x, y];

				return defValue;
			}
			set
			{
				if (x >= 0 && x < width &&
					y >= 0 && y < height)
					data[x, y] = value;
			}
        }

		/// <summary>
		/// Belegt die Matrix mit einem Wert.
		/// </summary>
		/// <param name="value">Der Wert, mit dem das Bild belegt werden soll.</param>
		public void Fill(T value)
		{
			// Columns are spread across threads; each thread writes only its own column x, so no
			// two threads write the same cell.
			Parallel.For(0, width,
				x =>
				{
					for (int y = 0; y < height; y++)
						data[x, y] = value;
				});
		}

		/// <summary>
		/// Belegt die Matrix mit auf Koordinaten basierenden Werten.
		/// </summary>
		/// <param name="generator">Eine Generatorfunktion, die Koordinaten in Werte des Elementtyps der Matrix überführt.</param>
		public void FillIndexed(Func<int, int, T> generator)
		{
			if (generator == null)
				throw new ArgumentNullException("generator");

			// The generator may run on several threads at once, so it must not change shared state
			// without synchronisation.
			Parallel.For(0, width,
				x =>
				{
					for (int y = 0; y < height; y++)
						data[x, y] = generator(x, y);
				});
		}

		/// <summary>
		/// Modifiziert alle Elemente in der Matrix.
		/// </summary>
		/// <param name="transfer">Eine Funktion, die zur Modifikation eines einzelnen Elementes der Matrix verwendet werden kann.</param>
		public void Apply(Func<T, T> transfer)
		{
			if (transfer == null)
				throw new ArgumentNullException("transfer");

			// Each cell is read and written by the same iteration, so the transfer sees the old
			// value of that cell only.
			Parallel.For(0, width,
				x =>
				{
					for (int y = 0; y < height; y++)
						data[x, y] = transfer(data[x, y]);
				});
		}

		/// <summary>
		/// Modifiziert alle Elemente in der Matrix.
		/// </summary>
		/// <param name="transfer">Eine Funktion, die zur Modifikation eines einzelnen Elementes der Matrix verwendet bekommt, die aktuelle x-Position, y-Position und den Wert des aktuellen Elementes.</param>
		public void ApplyIndexed(Func<int, int, T, T> transfer)
		{
			if (transfer == null)
				throw new ArgumentNullException("transfer");

			Parallel.For(0, width,
				x =>
				{
					for (int y = 0; y < height; y++)
						data[x, y] = transfer(x, y, data[x, y]);
				});
		}

		/// <summary>
		/// Erstellt ein Bild einen anderen Typs, das punktweise auf der Basis dieser Matrix erstellt worden ist.
		/// </summary>
		/// <typeparam name="TTarget">Der Zieltyp des Bildes.</typeparam>
		/// <param name="transfer">Eine Überführungsfunktion des Typs auf der Basis eines Typs in einen anderen.</param>
		/// <returns>Eine Matrix mit punktweise Elementen, die auf der Basis dieser Matrix erstellt worden ist.</returns>
		public Matrix<TTarget> Map<TTarget>(Func<T, TTarget> transfer)
		{
			if (transfer == null)
				throw new ArgumentNullException("transfer");

			// Builds a new array of the same size; this matrix is left unchanged, and defValue is
			// not carried over to the result.
			TTarget[,] resData = new TTarget[width, height];
			Parallel.For(0, width,
				x =>
				{
					for (int y = 0; y < height; y++)
						resData[x, y] = transfer(data[x, y]);
				});

			return new Matrix<TTarget>(resData);
		}

		/// <summary>
		/// Erstellt ein Bild einen anderen Typs, das punktweise auf der Basis dieser Matrix erstellt worden ist.
		/// </summary>
		/// <typeparam name="TTarget">Der Zieltyp des Bildes.</typeparam>
		/// <param name="transfer">Eine Überführungsfunktion des Typs auf der Basis eines Typs in einen anderen.</param>
		/// <returns>Eine Matrix mit punktweise Elementen, die auf der Basis dieser Matrix erstellt worden ist.</returns>
		public Matrix<TTarget> MapIndexed<TTarget>(Func<int, int, T, TTarget> transfer)
		{
			if (transfer == null)
				throw new ArgumentNullException("transfer");

			TTarget[,] resData = new TTarget[width, height];
			Parallel.For(0, width,
				x =>
				{
					for (int y = 0; y < height; y++)
						resData[x, y] = transfer(x, y, data[x, y]);
				});

			return new Matrix<TTarget>(resData);
		}

		/// <summary>
		/// Erstellt eine kompakte Kopie der Matrix.
		/// </summary>
		/// <returns>Eine Kopie der Matrix.</returns>
		public Matrix<T> Copy()
		{
			// The array is cloned shallowly, so for reference types both matrices share the same
			// element objects.
			return new Matrix<T>((T[,])data.Clone(), defValue);
		}

		/// <summary>
		/// Erstellt einen Matrix aus einem Ausschnitt der gegebenen Matrix.
		/// </summary>
		/// <param name="regionX">Die linke Koordinate der einzelnen Pixel im Ausschnitt.</param>
		/// <param name="regionY">Die obere Koordinate der einzelnen Pixel im Ausschnitt.</param>
		/// <param name="regionWidth">Die Breite des Ausschnittes.</param>
		/// <param name="regionHeight">Die Höhe des Ausschnittes.</param>
		/// <returns>Eine Matrix, die aus dem Ausschnitt der gegebenen Matrix kompakt und kopiert erstellt wurde.</returns>
		public Matrix<T> CopyRegion(int regionX, int regionY, int regionWidth, int regionHeight)
		{
			// Only negative sizes are checked; a region that reaches past the bounds throws from
			// the array access rather than yielding defValue.
			if (regionWidth < 0)
				throw new IndexOutOfRangeException("The given regionWidth is less then zero.");

			if (regionHeight < 0)
				throw new IndexOutOfRangeException("The given regionHeight is less then zero.");

			T[,] resData = new T[regionWidth, regionHeight];
			for (int x = 0; x < regionWidth; x++)
			{
				int absX = regionX + x;
				for (int y = 0; y < regionHeight; y++)
					resData[x, y] = data[absX, regionY + y];
			}

			return new Matrix<T>(resData, defValue);
		}

		/// <summary>
		/// Erzeuge einen horizontalen Vektor aus einer Reihe der gegebenen Matrix.
		/// </summary>
		/// <param name="y">Der Reihenindex in der gegebenen Matrix.</param>
		/// <returns>Einen Vektor, der aus der Zeile der gegebenen Matrix erstellt wurde.</returns>
		public Vector<T> CopyXVector(int y)
		{
			// Reads the array directly, so a row index outside the bounds throws instead of
			// returning defValue.
			T[] resData = new T[width];
			for (int x = 0; x < width; x++)
				resData[x] = data[x, y];

			return new Vector<T>(resData, defValue);
		}

		/// <summary>
		/// Erzeuge einen vertikalen Vektor aus einer Spalte der gegebenen Matrix.
		/// </summary>
		/// <param name="x">Der Spaltenindex in der gegebenen Matrix.</param>
		/// <returns>Einen Vektor, der aus der Spalte der gegebenen Matrix erstellt wurde.</returns>
		public Vector<T> CopyYVector(int x)
		{
			T[] resData = new T[height];
			for (int y = 0; y < height; y++)
				resData[y] = data[x, y];

			return new Vector<T>(resData, defValue);
		}

		/// <summary>
		/// Erstellt einen Skalar aus einem Element der gegebenen Matrix.
		/// </summary>
		/// <param name="x">Die x-Koordinate des Elementes, das kopiert werden soll.</param>
		/// <param name="y">Die y-Koordinate des Elementes, das kopiert werden soll.</param>
		/// <returns>Einen Skalar aus einem Element der gegebenen Matrix.</returns>
		public Scalar<T> CopyCell(int x, int y)
		{
			return new Scalar<T>(data[x, y]);
		}

		#endregion IMatrix Implementation
        
		#region IND Implementation

		/// <summary>
		/// Gibt zurück, wie viele Dimensionen diese Matrix auf der Basis eines mehrdimensionalen Feldes besitzt.
		/// </summary>
		public int DimensionCount
		{
			get { return 2; }
		}

		/// <summary>
		/// Besagt, für eine angegebene Dimension, die Größe der Matrix.
		/// </summary>
		/// <param name="dimension">Die Dimension (1 für die Breite, 2 für die Höhe).</param>
		/// <returns>Die Größe in der angegebenen Dimension, 1 für alle übrigen Dimensionen.</returns>
		public int GetSize(int dimension)
		{
			// Dimensions are numbered from 1; any other number, including 0, returns 1.
			switch (dimension)
			{
				case 1:
					return width;
				case 2:
					return height;
				default:
					return 1;
			}
		}

		/// <summary>
		/// Liefert ein Element aus der Matrix heraus.
		/// </summary>
		/// <param name="addr">Die Koordinate innerhalb der Matrix (x, y).</param>
		/// <returns>Das Element an der Stelle (x, y), gibt den Standardwert zurück wenn das Element außerhalb der Grenzen der Matrix liegt.</returns>
		public T GetValue(params int[] addr)
		{
			// Missing coordinates count as 0, so GetValue() returns element (0, 0) and GetValue(3)
			// returns element (3, 0).
			int x = 0, y = 0;
			if (addr.Length > 0)
				x = addr[0];

			if (addr.Length > 1)
				y = addr[1];

			if (x < 0 || x >= width ||
				y < 0 || y >= height)
				return defValue;

			return data[x, y];
		}

		public object GetValueAsObject(params int[] addr)
		{
			return this.GetValue(addr);
		}

		/// <summary>
		/// Liefert ein Element aus der Matrix heraus.
		/// </summary>
		/// <param name="x">Die x-Koordinate des Elementes.</param>
		/// <param name="y">Die y-Koordinate des Elementes.</param>
		/// <returns>Das Element an der Stelle (<paramref name="x"/>, <paramref name="y"/>).</returns>
		public T GetValue(int x, int y)
		{
			// Unlike the params overload and the indexer, this overload does no bounds check and
			// throws outside the matrix.
			return data[x, y];
		}

		public object GetValueAsObject(int x, int y)
		{
			return data[x, y];
		}

		#endregion

		#region IEnumerable implementation

		/// <summary>
		/// Liefert einen IEnumerator, der die Zeilen der Matrix als Vektoren liefert.
		/// </summary>
		/// <returns>Einen IEnumerator mit den Zeilen der MAtrix.</returns>
		public IEnumerator<Vector<T>> GetEnumerator()
		{
			// Each row is copied into a new vector, so enumerating allocates one vector per row
			// and changes to a vector do not reach the matrix.
			for (int y = 0; y < height; y++)
				yield return this.CopyXVector(y);
		}

		/// <summary>
		/// Liefert einen IEnumerator, der die Zeilen der Matrix als Vektoren liefert.
		/// </summary>
		/// <returns>Einen IEnumerator mit den Zeilen der MAtrix.</returns>
		IEnumerator IEnumerable.GetEnumerator()
		{
			for (int y = 0; y < height; y++)
				yield return this.CopyXVector(y);
		}

		#endregion IEnumerable Implementation
	}
}
