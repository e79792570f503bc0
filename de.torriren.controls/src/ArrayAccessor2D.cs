/*
 * Wraps a 2D array so it can be read through logical row and column indices. The matrix order
 * decides which array dimension counts as rows, and the two scan directions decide whether each
 * index is mirrored. The constructor picks one of eight read methods once and stores it in Reader,
 * so reads need no further branching. Rows and Columns report the logical sizes, which are the
 * array lengths swapped for ColumnRow.
 */
using System;

namespace de.torriren.controls
{
    internal delegate T Getter2<out T>(int row, int column);

    internal delegate void Setter2<in T>(int row, int column, T value);

    internal class ArrayAccessor2D<T>
    {
        private readonly T[,] data;
        private readonly int rows, columns;
        /// <summary>
        /// Set once in the constructor; each call maps (row, column) through the configured order
        /// and directions.
        /// </summary>
        public readonly Getter2<T> Reader;

        public T[,] Raw { get { return this.data; } }
        public int Rows { get { return this.rows; } }
        public int Columns { get { return this.columns; } }

        public static ArrayAccessor2D<T> Create(T[,] data, MatrixOrder matrixOrder, ScanDirection rowDirection, ScanDirection columnDirection)
        {
            // Returns null for a null array, where the constructor would throw.
            if (data == null) return null;
            return new ArrayAccessor2D<T>(data, matrixOrder, rowDirection, columnDirection);
        }

        public ArrayAccessor2D(T[,] data, MatrixOrder matrixOrder, ScanDirection rowDirection, ScanDirection columnDirection)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            this.data = data;
            if (matrixOrder == MatrixOrder.RowColumn) {
                this.rows = this.data.GetLength(0);
                this.columns = this.data.GetLength(1);
                if (rowDirection == ScanDirection.NearFar) {
                    if (columnDirection == ScanDirection.NearFar)
                        Reader = Read_RC_NF_NF;
                    else
                        Reader = Read_RC_NF_FN;
                } else {
                    if (columnDirection == ScanDirection.NearFar)
                        Reader = Read_RC_FN_NF;
                    else
                        Reader = Read_RC_FN_FN;
                }
            } else {
                // With ColumnRow the array's second dimension holds the logical rows, so Rows and
                // Columns are the array lengths swapped.
                this.rows = this.data.GetLength(1);
                this.columns = this.data.GetLength(0);
                if (rowDirection == ScanDirection.NearFar) {
                    if (columnDirection == ScanDirection.NearFar)
                        Reader = Read_CR_NF_NF;
                    else
                        Reader = Read_CR_NF_FN;
                } else {
                    if (columnDirection == ScanDirection.NearFar)
                        Reader = Read_CR_FN_NF;
                    else
                        Reader = Read_CR_FN_FN;
                }
            }
        }

        private T Read_RC_NF_NF(int row, int column)
        {
            return this.data[row, column];
        }

        private T Read_RC_NF_FN(int row, int column)
        {
            // Mirrors the column: with 5 columns, logical column 0 reads array column 4.
            return this.data[row, this.columns - 1 - column];
        }

        private T Read_RC_FN_NF(int row, int column)
        {
            return this.data[this.rows - 1 - row, column];
        }

        private T Read_RC_FN_FN(int row, int column)
        {
            return this.data[this.rows - 1 - row, this.columns - 1 - column];
        }

        private T Read_CR_NF_NF(int row, int column)
        {
            // Logical row indexes array dimension 1 and logical column indexes dimension 0.
            return this.data[column, row];
        }

        private T Read_CR_NF_FN(int row, int column)
        {
            // Logical column indexes dimension 0 and is mirrored; logical row indexes dimension 1
            // unchanged.
            return this.data[this.columns - 1 - column, row];
        }

        private T Read_CR_FN_NF(int row, int column)
        {
            return this.data[column, this.rows - 1 - row];
        }

        private T Read_CR_FN_FN(int row, int column)
        {
            return this.data[this.columns - 1 - column, this.rows - 1 - row];
        }
    }
}
