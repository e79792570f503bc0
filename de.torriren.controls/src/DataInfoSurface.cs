/*
 * Describes a sampled surface for display: a grid of surface values, an optional second grid for
 * colouring, the physical extent in X and Y, a Z scale, a unit string per axis, and how the
 * array's two dimensions map to rows and columns. One of the constructors sets all state once. The
 * shorter constructors default the ordering to RowColumn with NearFar in both directions. Rows and
 * Columns are read from Data through RowDimension and ColumnDimension, so they follow MatrixOrder.
 */
namespace de.torriren.controls
{
    public class DataInfoSurface : DataInfoBase
    {
        #region Properties

        /// <summary>
        /// Grid of surface values; MatrixOrder decides which of its two dimensions holds rows and
        /// which holds columns.
        /// </summary>
        public float[,] Data { get; private set; }

        /// <summary>
        /// Second grid of values for colouring, with its unit in ColorDataUnit; no constructor
        /// checks its size against Data.
        /// </summary>
        public float[,] ColorData { get; private set; }

        public double PhysicalSizeX { get; private set; }

        public double PhysicalSizeY { get; private set; }

        public double PhysicalZScale { get; private set; }

        public string PhysicalXUnit { get; private set; }

        public string PhysicalYUnit { get; private set; }

        public string PhysicalZUnit { get; private set; }

        public string ColorDataUnit { get; private set; }

        public MatrixOrder MatrixOrder { get; private set; }

        public ScanDirection RowDirection { get; private set; }

        public ScanDirection ColumnDirection { get; private set; }

        #endregion

        #region Constructors

        public DataInfoSurface(float[,] data, float[,] colorData,
            MatrixOrder matrixOrder, ScanDirection rowDirection, ScanDirection columnDirection,
            double physicalSizeX, double physicalSizeY, double physicalZScale,
            string physicalXUnit, string physicalYUnit, string physicalZUnit,
            string colorDataUnit,
            string name)
        {
            MatrixOrder = matrixOrder;
            RowDirection = rowDirection;
            ColumnDirection = columnDirection;
            Data = data;
            ColorData = colorData;
            PhysicalSizeX = physicalSizeX;
            PhysicalSizeY = physicalSizeY;
            PhysicalZScale = physicalZScale;
            PhysicalXUnit = physicalXUnit;
            PhysicalYUnit = physicalYUnit;
            PhysicalZUnit = physicalZUnit;
            ColorDataUnit = colorDataUnit;
            Name = name;
        }

        public DataInfoSurface(float[,] data, float[,] colorData,
            double physicalSizeX, double physicalSizeY, double physicalZScale,
            string physicalXUnit, string physicalYUnit, string physicalZUnit,
            string colorDataUnit,
            string name)
        {
            Name = name;
            MatrixOrder = MatrixOrder.RowColumn;
            RowDirection = ScanDirection.NearFar;
            ColumnDirection = ScanDirection.NearFar;
            Data = data;
            ColorData = colorData;
            PhysicalSizeX = physicalSizeX;
            PhysicalSizeY = physicalSizeY;
            PhysicalZScale = physicalZScale;
            PhysicalXUnit = physicalXUnit;
            PhysicalYUnit = physicalYUnit;
            PhysicalZUnit = physicalZUnit;
            ColorDataUnit = colorDataUnit;
        }

        /// <summary>
        /// Uses the one unit string for X, Y and Z alike.
        /// </summary>
        public DataInfoSurface(float[,] data, float[,] colorData,
            double physicalSizeX, double physicalSizeY, double physicalZScale,
            string physicalUnit, string colorDataUnit,
            string name)
        {
            Name = name;
            MatrixOrder = MatrixOrder.RowColumn;
            RowDirection = ScanDirection.NearFar;
            ColumnDirection = ScanDirection.NearFar;
            Data = data;
            ColorData = colorData;
            PhysicalSizeX = physicalSizeX;
            PhysicalSizeY = physicalSizeY;
            PhysicalZScale = physicalZScale;
            PhysicalXUnit = physicalUnit;
            PhysicalYUnit = physicalUnit;
            PhysicalZUnit = physicalUnit;
            ColorDataUnit = colorDataUnit;
        }

        /// <summary>
        /// Minimal form: the physical size equals the grid size in samples, the Z scale is 1, and
        /// all unit strings stay null.
        /// </summary>
        public DataInfoSurface(float[,] data, float[,] colorData, string name)
        {
            Name = name;
            MatrixOrder = MatrixOrder.RowColumn;
            RowDirection = ScanDirection.NearFar;
            ColumnDirection = ScanDirection.NearFar;
            Data = data;
            ColorData = colorData;
            // Columns reads MatrixOrder, so the ordering must already be assigned above. For a
            // RowColumn grid of float[100, 200], PhysicalSizeX becomes 200 and PhysicalSizeY
            // becomes 100; with a null grid both fall back to 1.
            PhysicalSizeX = data != null ? Columns : 1;
            PhysicalSizeY = data != null ? Rows : 1; ;
            PhysicalZScale = 1;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Index of the array dimension that holds rows: 0 for RowColumn and 1 for any other order.
        /// So float[100, 200] has 100 rows in RowColumn order and 200 otherwise.
        /// </summary>
        public int RowDimension
        {
            get { return MatrixOrder == MatrixOrder.RowColumn ? 0 : 1; }
        }

        public int ColumnDimension
        {
            get { return MatrixOrder == MatrixOrder.RowColumn ? 1 : 0; }
        }

        /// <summary>
        /// Rows and Columns dereference Data, so they need a non-null grid.
        /// </summary>
        public int Rows
        {
            get { return Data.GetLength(RowDimension); }
        }

        public int Columns
        {
            get { return Data.GetLength(ColumnDimension); }
        }

        #endregion
    }
}
