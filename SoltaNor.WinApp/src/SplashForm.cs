/*
 * Shows a borderless, topmost splash window with an optional background image and a status line,
 * and closes it by fading out. Two timers drive it. timer waits Time milliseconds and then hands
 * off to timerFade. timerFade lowers Opacity every FadeInterval milliseconds until the form is
 * fully transparent, then closes it. Clicking the form skips the wait and starts the fade at once,
 * and ShowMessage routes its updates through GuiThreadHelper.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace SoltaNor.WinApp {
    internal class SplashForm : Form {

        private IContainer components;
        private Timer timer;
        private Timer timerFade;
        private Label lblMessage;

        /// <summary />
        public static SplashForm ShowSplashForm(int time, int fadeTime, int fadeInterval, bool startTimer) {
            // The property values are set after the constructor runs, so they replace the defaults
            // of 2500 ms wait, 2000 ms fade and 25 ms fade interval.
            var form =new SplashForm(startTimer) { Time = time, FadeTime = fadeTime, FadeInterval = fadeInterval };          
            form.Show();
            return form;
        } 
        
        /// <summary>
        /// Total fade duration in milliseconds; timerFade_Tick divides by it to get the opacity
        /// step.
        /// </summary>
        private int fadeTime = 2000; 

        #region Construction

        /// <summary />
        public SplashForm(bool startTimer) {
            InitializeComponent();
  
            string appLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string img = Path.Combine(appLocation, "media", "splash.jpg");
            // A missing or unreadable image leaves the form without a background, because any
            // exception from loading is ignored.
            try {
                if (File.Exists(img)) {
                    BackgroundImage = Image.FromFile(img);

                }
            } catch (Exception) {
                // gah! please don't annoy endusers in generic code.
            }
            // This runs after InitializeComponent, which enables timer, so startTimer decides
            // whether the close countdown starts.
            timer.Enabled = startTimer; // Start autoclose timer
        }

        #endregion

        private void timer_Tick(object sender, EventArgs e) {
            // The wait timer fires once: it starts the fade and turns itself off.
            timerFade.Enabled = true;
            timer.Enabled = false;
        }

        #region Properties

        /// <summary />
        public int FadeInterval {
            get { return timerFade.Interval; }
            set { timerFade.Interval = value; }
        }

        /// <summary />
        public int FadeTime {
            get {
                return fadeTime;
            }

            set {
                fadeTime = value;
             }
        }

        /// <summary />
        public int Time {
            get { return timer.Interval; }
            set { timer.Interval = value; }
        }

        /// <summary />
        public void StartCloseTimer() {
            timer.Enabled = true;
        }

        /// <summary />
        public void ShowMessage(string message) {
            // When GuiThreadHelper.InvokeAsync returns true, this call returns without touching
            // the label; the helper was handed this same method and message.
            if (GuiThreadHelper.InvokeAsync(this, new Action<string>(ShowMessage), message)) return;
            lblMessage.Text = message;
            // DoEvents lets the label repaint while the caller is still busy on the GUI thread.
            Application.DoEvents();
        }

        #endregion

        private void timerFade_Tick(object sender, EventArgs e) {
            // Each tick removes Interval/fadeTime of opacity; with 25 and 2000 that is 0.0125 per
            // tick, about 80 ticks or 2 seconds from fully opaque. Form.Opacity stores a value
            // below 0 as 0, so the last step reaches 0.
            Opacity -= (double)timerFade.Interval / (double)fadeTime;
            if (Opacity == 0) { 
                timerFade.Enabled = false;
                Close();
            }
        }

        private void SplashForm_Click(object sender, EventArgs e) {
            // A click takes the same path as the wait timer expiring, which starts the fade early.
            timer_Tick(sender, e);
        }

        /// <summary />
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.components = new Container();
            this.timer = new Timer(this.components);
            this.timerFade = new Timer(this.components);
            this.lblMessage = new Label();
            this.SuspendLayout();
            // 
            // timer
            // 
            this.timer.Enabled = true;
            this.timer.Interval = 2500;
            this.timer.Tick += new EventHandler(this.timer_Tick);
            // 
            // timerFade
            // 
            this.timerFade.Interval = 25;
            this.timerFade.Tick += new EventHandler(this.timerFade_Tick);
            // 
            // lblMessage
            // 
            this.lblMessage.AutoEllipsis = true;
            this.lblMessage.BackColor = Color.White;
            this.lblMessage.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lblMessage.ForeColor = Color.Black;
            this.lblMessage.Location = new Point(0, 233);
            this.lblMessage.Margin = new Padding(0);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Padding = new Padding(16, 0, 16, 0);
            this.lblMessage.Size = new Size(392, 19);
            this.lblMessage.TabIndex = 0;
            this.lblMessage.Text = "Splashform";
            this.lblMessage.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // SplashForm
            // 
            this.BackgroundImageLayout = ImageLayout.Center;
            this.ClientSize = new Size(392, 266);
            this.ControlBox = false;
            this.Controls.Add(this.lblMessage);
            this.FormBorderStyle = FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SplashForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "SplashForm";
            this.TopMost = true;
            this.Click += new EventHandler(this.SplashForm_Click);
            this.ResumeLayout(false);
        }

    }
}
