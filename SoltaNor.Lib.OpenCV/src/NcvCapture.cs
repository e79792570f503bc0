/*
 * Grabs small frames from capture device 0 while switched on by the active port. A 40 ms timer,
 * about 25 frames per second, sets the tick flag and calls Activate. Work first applies any fresh
 * valid boolean on the active port to the timer. Then, if a tick is pending, it queries one frame,
 * sends it and clears the flag. The timer starts disabled, so no frames are sent until true
 * arrives.
 */
using System.Drawing;
using System.Timers;
using SoltaNor.Core;
using Emgu.CV;
using Emgu.CV.Structure;

namespace SoltaNor.Lib.OpenCV
{
    [NodeInfo("cvCapture", "OpenCV", "Greift ein Bild von der Standardkamera ab.")]
    public class NcvCapture : Node
    {
        static NcvCapture()
        {
            ImageConverter.Initialize();
        }

        // ===== Felder =====
        private readonly System.Timers.Timer
            timer;
        private readonly InPort
            activeIP;
        private readonly OutPort
            imgOP;

        private readonly ICapture
            capture;

        /// <summary>
        /// Set in the timer's Elapsed handler, which System.Timers.Timer raises on a thread-pool
        /// thread, and cleared in Work after a frame is sent.
        /// </summary>
        private bool
            tick;
        // =====

        public NcvCapture()
        {
            timer = new System.Timers.Timer
                        {
                            Interval = 40,
                            Enabled = false
                        };
            timer.Elapsed += (sender, args) =>
                                 {
                                     tick = true;
                                     Activate();
                                 };

            activeIP = new InPort(this, "active", typeof (bool));
            imgOP = new OutPort(this, "image", typeof (Image<Bgr, byte>));

            AttachExtension(new InPortPersistenceExt());

            capture = new Capture(0);
        }

        public override void Work()
        {
            // Only a new, valid token switches the timer, so repeated or unset tokens keep the
            // current on/off state.
            if(activeIP.IsCurrentTokenNew && activeIP.CurrentTokenState == TokenState.Valid)
            {
                timer.Enabled = activeIP.GetCurrentValue(false);
            }

            if(tick)
            {
                imgOP.UpdateToken(capture.QuerySmallFrame());
                tick = false;
            }
        }
    }
}
