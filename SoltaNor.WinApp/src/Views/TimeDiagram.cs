/*
 * Collects values into beams, where each beam holds the mean of its group for both values, stored
 * oldest first. UpdateValue adds to running sums, overwrites the newest beam until the group is
 * full, and then clears the sums so the next value opens a new beam. Beams that no longer fit the
 * width are dropped. OnPaint draws from the right edge leftwards and maps each mean between Min
 * and Max with ToY. Reset drops all beams and any group in progress.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SoltaNor.WinApp.Views
{
    /// <summary>
    /// Scrolling bar diagram of the values given to UpdateValue: every GroupSize values make one
    /// beam of BeamWidth pixels showing their mean, the newest beam on the right. An optional second
    /// value is drawn as a narrower beam in ForeColor2 in front of the first.
    /// </summary>
    internal class TimeDiagram : Control
    {
        private readonly List<float[]> beams = new List<float[]>();
        /// <summary>
        /// Sums of the group in progress; count 0 means the next value starts a new beam.
        /// </summary>
        private float sum1, sum2;
        private int count;
        private bool hasSecondValue;

        public TimeDiagram()
        {
            // Double buffering avoids flicker, and ResizeRedraw repaints on resize because beam
            // positions depend on the width.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            BeamWidth = 8;
            GroupSize = 1;
            Max = 100F;
            ForeColor2 = Color.Red;
            GridColor = Color.Silver;
        }

        [DefaultValue(8)]
        public int BeamWidth { get; set; }

        public Color ForeColor2 { get; set; }

        public Color GridColor { get; set; }

        [DefaultValue(1)]
        public int GroupSize { get; set; }

        public float Max { get; set; }

        public float Min { get; set; }

        /// <summary>
        /// Shows the second value of UpdateValue(float, float).
        /// </summary>
        public void InitSecondValue()
        {
            hasSecondValue = true;
        }

        public void UpdateValue(float value)
        {
            UpdateValue(value, 0F);
        }

        public void UpdateValue(float value, float value2)
        {
            sum1 += value;
            sum2 += value2;
            count++;
            // With GroupSize 3 and values 10, 20, 30, the newest beam shows 10, then 15, then 20.
            var beam = new[] { sum1 / count, sum2 / count };
            // The running mean replaces the newest beam until its group is full.
            if (count == 1)
                beams.Add(beam);
            else
                beams[beams.Count - 1] = beam;
            // Max(1, …) makes a GroupSize of 0 or below act like 1.
            if (count >= Math.Max(1, GroupSize))
            {
                sum1 = sum2 = 0F;
                count = 0;
            }
            // Width 100 and BeamWidth 8 keep 13 beams, where the extra beam fills the 4 pixels
            // left at the left edge.
            int visible = Width / Math.Max(1, BeamWidth) + 1;
            if (beams.Count > visible)
                beams.RemoveRange(0, beams.Count - visible);
            Invalidate();
        }

        public void Reset()
        {
            beams.Clear();
            sum1 = sum2 = 0F;
            count = 0;
            Invalidate();
        }

        private int ToY(float value)
        {
            float range = Max - Min;
            // An empty or inverted range gives every beam zero height.
            if (range <= 0F) return Height;
            // Values are clamped to the range. With Min 0, Max 100 and Height 50, the value 30
            // maps to y 35.
            float f = Math.Max(0F, Math.Min(1F, (value - Min) / range));
            return (int)Math.Round(Height - f * Height);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var g = e.Graphics;
            g.Clear(BackColor);
            using (var grid = new Pen(GridColor))
            {
                // Three lines at the quarters of the height.
                for (int i = 1; i < 4; i++)
                    g.DrawLine(grid, 0, Height * i / 4, Width, Height * i / 4);
            }
            using (var brush1 = new SolidBrush(ForeColor))
            using (var brush2 = new SolidBrush(ForeColor2))
            {
                int x = Width;
                // Drawing starts with the newest beam at the right and stops once x passes the
                // left edge.
                for (int i = beams.Count - 1; i >= 0 && x > 0; i--)
                {
                    x -= BeamWidth;
                    int y1 = ToY(beams[i][0]);
                    // One pixel of each slot stays empty as a gap between beams.
                    g.FillRectangle(brush1, x, y1, BeamWidth - 1, Height - y1);
                    if (hasSecondValue)
                    {
                        int y2 = ToY(beams[i][1]);
                        // With BeamWidth 8 the second beam starts 2 pixels in and is 3 pixels
                        // wide.
                        g.FillRectangle(brush2, x + BeamWidth / 4, y2, Math.Max(1, BeamWidth / 2 - 1), Height - y2);
                    }
                }
            }
        }
    }
}
