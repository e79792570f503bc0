using System.Xml.Serialization;

namespace de.torriren.controls
{
    public class DataInfoBase
    {
        public string Name { get; protected set; }
    }

    /// <summary>
    /// A value grid with its physical extent and units. Which array dimension counts rows depends
    /// on MatrixOrder.
    /// </summary>
    public class DataInfoMatrix : DataInfoBase
    {
        /// <summary>
        /// An matrix with several numbers,
        /// for example a Topographic or Spectroscopic image.
        /// </summary>
        [XmlIgnore]
        public float[,] Data { get; private set; }

        public double PhysicalSizeX { get; private set; }
        public double PhysicalSizeY { get; private set; }
        public double DataScale { get; private set; }
        /// <summary>
        /// A descripton of the physical unit of the horizontal axis,
        /// independent of the targeted number range in memory.
        /// For example nm or rad.
        /// </summary>
        public string PhysicalXUnit { get; private set; }
        /// <summary>
        /// A descripton of the physical unit of the vertical axis,
        /// independent of the targeted number range in memory.
        /// For example nm or rad.
        /// </summary>
        public string PhysicalYUnit { get; private set; }
        /// <summary>
        /// A descripton of the unit of the data values.
        /// For example nm or rad.
        /// </summary>
        public string DataUnit { get; private set; }
        public MatrixOrder MatrixOrder { get; private set; }
        /// <summary>
        /// The direction of scanning in horizontal direction while recording the topography image
        /// </summary>
        public ScanDirection RowDirection { get; private set; }
        /// <summary>
        /// The direction of scanning in vertical direction while recording the topography image
        /// </summary>
        public ScanDirection ColumnDirection { get; private set; }

        public DataInfoMatrix(float[,] data, MatrixOrder matrixOrder,
                            ScanDirection rowDirection, ScanDirection columnDirection,
                            double physicalSizeX, double physicalSizeY, double dataScale, 
                            string physicalXUnit, string physicalYUnit, string dataUnit,
                            string name)
        {
            // The other constructors default to RowColumn order and NearFar in both directions.
            MatrixOrder = matrixOrder;
            RowDirection = rowDirection;
            ColumnDirection = columnDirection;
            Data = data;
            PhysicalSizeX = physicalSizeX;
            PhysicalSizeY = physicalSizeY;
            DataScale = dataScale;
            PhysicalXUnit = physicalXUnit;
            PhysicalYUnit = physicalYUnit;
            DataUnit = dataUnit;
            Name = name;
        }

        public DataInfoMatrix(float[,] data, 
                            double physicalSizeX, double physicalSizeY, double dataScale,
                            string physicalXUnit, string physicalYUnit,
                            string dataUnit, string name)
        {
            MatrixOrder = MatrixOrder.RowColumn;
            RowDirection = ScanDirection.NearFar;
            ColumnDirection = ScanDirection.NearFar;
            Data = data;
            PhysicalSizeX = physicalSizeX;
            PhysicalSizeY = physicalSizeY;
            DataScale = dataScale;
            PhysicalXUnit = physicalXUnit;
            PhysicalYUnit = physicalYUnit;
            DataUnit = dataUnit;
            Name = name;
        }

        /// <summary>
        /// The number of rows in the data matrix
        /// </summary>
        public int Rows
        {
            // Data must not be null here.
            get { return Data.GetLength(RowDimension); }
        }

        /// <summary>
        /// The number of columns in the data matrix
        /// </summary>
        public int Columns
        {
            get { return Data.GetLength(ColumnDimension); }
        }

        /// <summary>
        /// One unit is used for both axes.
        /// </summary>
        public DataInfoMatrix(float[,] data, 
                            double physicalSizeX, double physicalSizeY, double dataScale,
                            string physicalUnit, string dataUnit,
                            string name)
        {
            Name = name;
            MatrixOrder = MatrixOrder.RowColumn;
            RowDirection = ScanDirection.NearFar;
            ColumnDirection = ScanDirection.NearFar;
            Data = data;
            PhysicalSizeX = physicalSizeX;
            PhysicalSizeY = physicalSizeY;
            DataScale = dataScale;
            PhysicalXUnit = physicalUnit;
            PhysicalYUnit = physicalUnit;
            DataUnit = dataUnit;
        }

        /// <summary>
        /// Physical sizes fall back to the pixel counts, one unit per pixel. For example, a 256 by
        /// 512 grid gives PhysicalSizeX 512 and PhysicalSizeY 256. Units stay null.
        /// </summary>
        public DataInfoMatrix(float[,] data, string name)
        {
            Name = name;
            // Must be set before Columns and Rows are read below, because they depend on it.
            MatrixOrder = MatrixOrder.RowColumn;
            RowDirection = ScanDirection.NearFar;
            ColumnDirection = ScanDirection.NearFar;
            Data = data;
            PhysicalSizeX = data != null ? Columns : 1;
            PhysicalSizeY = data != null ? Rows : 1;
            DataScale = 1;
        }

        /// <summary>
        /// Index of the array dimension that counts rows. ColumnRow means data[column, row].
        /// RowDimension and ColumnDimension are always 0 and 1 in some order.
        /// </summary>
        public int RowDimension
        {
            get
            {
                // Any value other than ColumnRow is treated as RowColumn.
                switch (MatrixOrder)
                {
                    case MatrixOrder.ColumnRow:
                        return 1;
                    default:
                        return 0;
                }
            }
        }

        public int ColumnDimension
        {
            get
            {
                switch (MatrixOrder)
                {
                    case MatrixOrder.ColumnRow:
                        return 0;
                    default:
                        return 1;
                }
            }
        }        
    }
}
