/*
 * Draws a histogram as horizontal bars stacked from bottom to top, one pixel row per group of
 * bins, each bar growing leftward from the right edge. Setting Histogram caches its maximum and a
 * log2(v+1) copy, then repaints, and painting lays a translucent log-scaled bar under the linear
 * one.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace de.torriren.controls
{
    partial class VerticalHistogram : UserControl
    {
        private const int LOG_HIST_ALPHA = 96;

        private int histMax;
        private float logHistMax;
        private int[] histogram;
        private float[] logHistogram;

        public VerticalHistogram() {
            InitializeComponent();
        }

        public int[] Histogram {
            get { return histogram; }
            set {
                histogram = value;
                if (histogram != null) {
                    histMax = histogram.Max();
                    // Taking log2 of v+1 keeps a zero count at zero; a count of 3 gives 2.
                    logHistogram = histogram.Select(v => (float)(Math.Log(v + 1) / Math.Log(2))).ToArray();
                    logHistMax = logHistogram.Max();
                }
                else logHistogram = null;
                Invalidate();
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e) { }

        private void ColorRuler_Paint(object sender, PaintEventArgs e) {
            var g = e.Graphics;
            g.Clear(this.BackColor);
            if (histogram == null || histogram.Length < 2) return;
            var pen = new Pen(this.ForeColor);
            var lpen = new Pen(Color.FromArgb(LOG_HIST_ALPHA, this.ForeColor));
            // Bins per pixel row: 256 bins on 128 rows gives step 2, so row 0 shows the larger of
            // bins 0 and 1; with more rows than bins, c becomes 1 and bins repeat.
            var step = (float)histogram.Length / (float)this.Height;
            var k1 = histMax > 0 ? (float)(this.Width - 6) / (float)histMax : 0f;
            var k2 = logHistMax > 0 ? (float)(this.Width - 6) / logHistMax : 0f;
            for (int i = 0; i < this.Height; i++) {
                var j = (int)Math.Floor(i * step);
                var k = (int)Math.Floor((i + 1) * step);
                var c = Math.Max(1, k - j);
                var v = histogram.Skip(j).Take(c).Max() * k1;
                var lv = logHistogram.Skip(j).Take(c).Max() * k2;
                // Row i is drawn at Height - i, so bin 0 sits at the bottom.
                g.DrawLine(lpen, this.Width - 4, this.Height - i, this.Width - 4 - lv, this.Height - i);
                g.DrawLine(pen, this.Width - 4, this.Height - i, this.Width - 4 - v, this.Height - i);
            }
            pen.Dispose();
        }

        /// <summary>
        /// The step and both bar scales depend on the size, so a resize needs a repaint.
        /// </summary>
        private void ColorRuler_Resize(object sender, EventArgs e) {
            Invalidate();
        }
    }
}
