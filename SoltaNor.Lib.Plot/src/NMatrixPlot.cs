/*
 * Shows a float[,] from the "data" input port in a PlotMatrix control hosted by a view-port
 * extension. The control is created only on the first request for that extension, and until then
 * Work drops incoming tokens. Each Work call wraps the array in a DataInfoMatrix and assigns it on
 * the control's thread, going through Invoke when called from elsewhere.
 */
using System;
using System.Windows.Forms;

using SoltaNor.Core;
using SoltaNor.Model;
using SoltaNor.Ext.Visual;

using SoltaNor.Lib.Plot.Properties;

using de.torriren.controls;

namespace SoltaNor.Lib.Plot
{
    [ResourceNodeInfo("Visualization")]
    public class NMatrixPlot : VisualNode
    {
        private readonly InPort ipData;
        
        private ViewPortExtension viewPort;
        private PlotMatrix plot;
        
        public NMatrixPlot()
            : base(false, false)
        {
            MatrixConverter.Initialize();
            ipData = new InPort(this, "data", typeof(float[,]));
        }

        protected override void BeforeUseExtension(Type extType)
        {
            base.BeforeUseExtension(extType);

            // The viewPort null check makes repeated requests reuse the one plot control instead
            // of attaching another extension.
            if (extType == typeof(ViewPortExtension) && viewPort == null)
            {
                plot = new PlotMatrix { Dock = DockStyle.Fill, PreviewColorScheme = true, PreviewColorSchemePlot = true };
                viewPort = new ViewPortExtension("plot", Resources.NMatrixPlot_DefaultViewTitle, Resources.ico_MatrixPlot);
                viewPort.ViewPortControl = plot;
                AttachExtension(viewPort);
            }
        }
        
        public override void Work(TokenSet ts)
        {
            if (plot == null) return;
            var dataObj = ts[ipData].Value;
            // A value that is not a float[,] becomes null here, and ApplyNewData then uses 1 for
            // both extents.
            var data = dataObj as float[,];
            ApplyNewData(data);
        }

        private void ApplyNewData(float[,] data)
        {
            if (plot.InvokeRequired)
            {
                plot.Invoke(new Action<float[,]>(ApplyNewData), data);
            }
            else
            {
                // The extents are GetLength(0) and then GetLength(1) as a double, so a 3x5 array
                // gives 3 and 5.0.
                plot.Data = new DataInfoMatrix(data,
                    MatrixOrder.ColumnRow, ScanDirection.FarNear, ScanDirection.NearFar,
                    data != null ? data.GetLength(0) : 1,
                    (double)(data != null ? data.GetLength(1) : 1), 1.0, null, null, null, null);
            }
        }
    }
}
