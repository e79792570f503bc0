/*
 * Shows a float[,] from the "data" port as a PlotSurface, optionally coloured by a second float[,]
 * from the "color" port. The surface control and its view-port extension are created on the first
 * request for that extension, and Work does nothing before that. Each Work call builds a
 * DataInfoSurface from both arrays and assigns it on the control's thread, re-entering
 * ApplyNewData through Invoke when needed.
 */
using System;
using System.Linq;
using System.Windows.Forms;

using SoltaNor.Core;
using SoltaNor.Model;
using SoltaNor.Ext.Visual;

using SoltaNor.Lib.Plot.Properties;

using de.torriren.controls;

namespace SoltaNor.Lib.Plot
{
    [ResourceNodeInfo("Visualization")]
    public class NSurfacePlot : VisualNode
    {
        private readonly InPort ipData;
        private readonly InPort ipColor;

        private ViewPortExtension viewPort;
        private PlotSurface plot;
        
        public NSurfacePlot()
            : base(false, false)
        {
            MatrixConverter.Initialize();
            ipData = new InPort(this, "data", typeof(float[,]));
            ipColor = new InPort(this, "color", typeof(float[,]));
            // Marked optional, and Work passes on whatever the as cast yields, so the colour
            // argument can be null.
            ipColor.IsMandatory = false;
        }        

        protected override void BeforeUseExtension(Type extType)
        {
            base.BeforeUseExtension(extType);

            if (extType == typeof(ViewPortExtension) && viewPort == null)
            {
                plot = new PlotSurface { Dock = DockStyle.Fill, PreviewColorScheme = true };
                viewPort = new ViewPortExtension("plot", Resources.NSurfacePlot_DefaultViewTitle, Resources.ico_SurfacePlot);
                viewPort.ViewPortControl = plot;
                AttachExtension(viewPort);
            }
        }

        public override void Work(TokenSet ts)
        {
            if (plot == null) return;
            Token dataToken = ts[ipData];
            float[,] data = dataToken.Value as float[,];
            var colorObj = ts[ipColor].Value;
            var color = colorObj as float[,];
            ApplyNewData(data, color);
        }

        private void ApplyNewData(float[,] data, float[,] color)
        {
            if (plot.InvokeRequired)
            {
                // Invoke runs ApplyNewData again on the control's thread with the same arrays,
                // where InvokeRequired is false.
                plot.Invoke(new Action<float[,], float[,]>(ApplyNewData), data, color);
            }
            else
            {
                // Unlike the matrix plot, this uses row-column order and swaps the extents to
                // GetLength(1) then GetLength(0). The third value is the larger dimension divided
                // by 4, so an 8x20 array gives 20, 8 and 5.0, while null data gives 1, 1 and 1.0.
                plot.Data = new DataInfoSurface(data, color,
                    MatrixOrder.RowColumn, ScanDirection.NearFar, ScanDirection.NearFar,
                    data != null ? data.GetLength(1) : 1,
                    data != null ? data.GetLength(0) : 1,
                    data != null ? Math.Max(data.GetLength(0), data.GetLength(1)) / 4.0 : 1.0, null, null, null, null, null);
            }
        }
    }
}
