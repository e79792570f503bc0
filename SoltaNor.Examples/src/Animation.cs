using System;
using System.Drawing;
using System.Windows.Forms;

namespace SoltaNor.Examples
{
    /// <summary>
    /// Demo control for the control panel of <see cref="NExampleAddition"/>: a dot circling the
    /// centre, moved on every timer tick while the animation is enabled.
    /// </summary>
    public class Animation : Control
    {
        private readonly Timer timer = new Timer { Interval = 40 };
        private int frame;

        public Animation()
        {
            DoubleBuffered = true;
            timer.Tick += delegate { frame++; Invalidate(); };
        }

        /// <summary>
        /// Starts or stops the animation.
        /// </summary>
        public bool AnimationEnabled
        {
            get { return timer.Enabled; }
            set { timer.Enabled = value; }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            float r = Math.Min(ClientSize.Width, ClientSize.Height) / 3f;
            double angle = frame * Math.PI / 30;
            float x = ClientSize.Width / 2f + (float)(r * Math.Cos(angle));
            float y = ClientSize.Height / 2f + (float)(r * Math.Sin(angle));
            using (Brush b = new SolidBrush(ForeColor))
                e.Graphics.FillEllipse(b, x - 4, y - 4, 8, 8);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                timer.Dispose();
            base.Dispose(disposing);
        }
    }
}
