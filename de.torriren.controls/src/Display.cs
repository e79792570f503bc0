/*
 * Hosts an OpenGL drawing surface in a Windows Forms control whose setup, per-frame update and
 * drawing come from callbacks. Nothing happens until Initialize creates the GL context, makes it
 * current and runs the viewport and scene setup once. Each Render call measures the milliseconds
 * since the previous call, derives Fps, reapplies any setup flagged as changed, runs UpdateScene
 * and invalidates the control. OnPaint then draws through RenderScene and swaps buffers. Render is
 * called by the host or, when PaintOnIdleTime is set, on every Application.Idle event.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using OpenTK.Graphics;

namespace de.torriren.controls
{
    class Display : GLControl
    {
        private bool initialized;
        private Stopwatch stopwatch;

        private SetupViewportCallback viewportSetupCallback;
        /// <summary>
        /// Set when the viewport callback is replaced or a re-run is triggered; the next Render
        /// consumes it, so a change is not applied at once.
        /// </summary>
        private bool viewportSetupChanged = false;
        public SetupViewportCallback ViewportSetup
        {
            get { return viewportSetupCallback; }
            set
            {
                if (value != viewportSetupCallback)
                {
                    viewportSetupCallback = value;
                    viewportSetupChanged = true;
                }
            }
        }
        public void TriggerViewPortSetup()
        {
            viewportSetupChanged = true;
        }

        private SetupSceneCallback sceneSetupCallback;
        /// <summary>
        /// Works like the viewport flag: the next Render reruns the scene setup.
        /// </summary>
        private bool sceneSetupChanged = false;
        public SetupSceneCallback SceneSetup
        {
            get { return sceneSetupCallback; }
            set
            {
                if (value != sceneSetupCallback)
                {
                    sceneSetupCallback = value;
                    sceneSetupChanged = true;
                }
            }
        }
        public void TriggerSceneSetup()
        {
            sceneSetupChanged = true;
        }

        public UpdateSceneCallback UpdateScene { get; set; }
        public RenderSceneCallback RenderScene { get; set; }

        public double Fps { get; private set; }

        private bool paintOnIdleTime;

        public bool PaintOnIdleTime
        {
            get
            {
                return paintOnIdleTime;
            }
            set
            {
                // The early return keeps the Idle handler from being added twice; outside design
                // mode only does setting true attach it.
                if (paintOnIdleTime == value) return;
                if (paintOnIdleTime) Application.Idle -= Application_Idle;
                paintOnIdleTime = value;
                if (paintOnIdleTime && !DesignMode) Application.Idle += Application_Idle;
            }
        }

        public void Initialize()
        {
            stopwatch = new Stopwatch();
            stopwatch.Start();

            // Mono creates no handle for a control whose parent has none, and the GL context
            // comes with the handle.
            if (!IsHandleCreated) CreateHandle();
            MakeCurrent();
            GL.ClearColor(BackColor);

            // Must be set before the two setup calls, because they return early while the control
            // is uninitialized.
            initialized = true;

            OnSetupViewport();
            OnSetupScene();

            // Each call to Initialize attaches these handlers again.
            Resize += DisplayResize;
            BackColorChanged += DisplayBackColorChanged;
        }

        private void DisplayResize(object sender, EventArgs e)
        {
            if (!initialized) return;
            MakeCurrent();
            OnSetupViewport();
            // A resize reapplies the viewport immediately rather than waiting for Render, then
            // requests a repaint.
            Invalidate();
        }

        private void DisplayBackColorChanged(object sender, EventArgs e)
        {
            if (!initialized) return;
            MakeCurrent();
            GL.ClearColor(BackColor);
        }

        private void Application_Idle(object sender, EventArgs e)
        {
            Render();
        }

        private void OnSetupViewport()
        {
            if (!initialized) return;
            int width = Width;
            int height = Height;
            if (ViewportSetup != null)
            {
                ViewportSetup(width, height);
            }
            else
            {
                // Without a callback, the viewport covers the whole control.
                GL.Viewport(0, 0, width, height);
            }
            viewportSetupChanged = false;
        }

        private void OnSetupScene()
        {
            if (!initialized || DesignMode) return;
            if (SceneSetup != null)
            {
                SceneSetup();
            }
            else
            {
                // The default projection maps GL units to pixels with the origin at the bottom
                // left, so a 400 by 300 control spans x 0 to 400 and y 0 to 300.
                GL.MatrixMode(OpenTK.Graphics.OpenGL.MatrixMode.Projection);
                GL.LoadIdentity();
                GL.Ortho(0.0, Width, 0.0, Height, -1.0, 1.0);

                GL.Disable(EnableCap.Lighting);
            }
            sceneSetupChanged = false;
        }

        public Bitmap GetSceneImage()
        {
            Bitmap result;
            var rect = base.ClientRectangle;
            result = new Bitmap(rect.Width, base.ClientRectangle.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            return result;
        }

        public void Render()
        {
            if (!initialized) return;

            // The slice is the time since the previous Render, or since Initialize for the first
            // one; 16 ms gives an Fps of 62.5.
            var time = ComputeTimeSlice();
            Fps = ComputeFramesPerSecond(time);
            OnUpdateScene(time);
            Invalidate();
        }

        private void OnUpdateScene(double time)
        {
            MakeCurrent();
            if (viewportSetupChanged) OnSetupViewport();
            if (sceneSetupChanged) OnSetupScene();
            if (UpdateScene != null) UpdateScene(time);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Before Initialize or in the designer, no GL context is used and GDI+ clears the
            // control instead.
            if (!initialized || DesignMode)
            {
                e.Graphics.Clear(BackColor);
                return;
            }

            MakeCurrent();
            if (RenderScene != null)
            {
                RenderScene();
            }
            else
            {
                GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
            }
            SwapBuffers();
        }

        /// <summary>
        /// Left empty so that WinForms paints no background over the GL surface before each frame.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        private double ComputeTimeSlice()
        {
            this.stopwatch.Stop();
            double totalMilliseconds = this.stopwatch.Elapsed.TotalMilliseconds;
            this.stopwatch.Reset();
            this.stopwatch.Start();
            return totalMilliseconds;
        }

        private static double ComputeFramesPerSecond(double time)
        {
            // A zero or negative slice yields 0 rather than an infinite rate.
            if (time <= 0.0) return 0;
            return 1000.0 / time;
        }
    }
}
