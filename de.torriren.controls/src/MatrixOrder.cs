namespace de.torriren.controls
{
    /// <summary>
    /// Order of appliance of the rows and columns of a matrix to identify
    /// the position of an element in that matrix.
    /// </summary>
    public enum MatrixOrder
    {
        /// <summary>
        /// Rows are the primary dimension and the columns are applied to the 
        /// rows as indices.
        /// </summary>
        RowColumn,

        /// <summary>
        /// Columns are the primary dimension and the rows are applied to the
        /// columns as indices.
        /// </summary>
        ColumnRow
    }
}
