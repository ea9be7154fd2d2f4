/*
 * Shows an indeterminate activity bar: a rounded track with a gradient segment that keeps sliding
 * across it while it runs. On completion the track fills with the primary gradient, and on failure
 * with the danger gradient. StartActivity, CompleteActivity and FailActivity are the only methods
 * that write the three state flags, and they leave at most one flag true. Each of them also starts
 * or stops the timer. The timer advances offset and invalidates, OnPaint reads offset to place the
 * segment, and when no flag is set only the empty track is drawn.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace BraroTec.Zenviza.Setup
{
    internal sealed class PremiumActivityBar : Control
    {
        /// <summary>
        /// This is a Windows Forms timer, so Tick runs on the UI thread and can change offset and
        /// call Invalidate directly. An interval of 32 ms gives roughly 31 frames per second.
        /// </summary>
        private readonly Timer timer;
        private int offset;
        private bool running;
        private bool completed;
        private bool failed;

        internal PremiumActivityBar()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            Height = InstallerPalette.Scale(12);
            timer = new Timer();
            timer.Interval = 32;
            timer.Tick += delegate
            {
                // The offset wraps at Width plus the scaled 120 or the segment width if that is
                // more, so the segment fully leaves the right edge before restarting. For example,
                // width 300 with Scale(120) at 120 wraps at 420, and width 600 wraps at 800.
                offset = (offset + InstallerPalette.Scale(6)) % Math.Max(1, Width + Math.Max(InstallerPalette.Scale(120), Width / 3));
                Invalidate();
            };
        }

        internal void StartActivity()
        {
            completed = false;
            failed = false;
            running = true;
            // Resetting offset to zero starts the segment fully to the left of the track, since
            // OnPaint places it at offset minus its width.
            offset = 0;
            timer.Start();
            Invalidate();
        }

        internal void CompleteActivity()
        {
            running = false;
            completed = true;
            failed = false;
            timer.Stop();
            Invalidate();
        }

        internal void FailActivity()
        {
            running = false;
            completed = false;
            failed = true;
            timer.Stop();
            Invalidate();
        }

        protected override void Dispose(bool disposing)
        {
            // The timer is disposed together with the control so its Tick handler stops with it.
            if (disposing) timer.Dispose();
            base.Dispose(disposing);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.Clear(Parent == null ? InstallerPalette.Surface : Parent.BackColor);
            // The track is at least Scale(5) high, and its corner radius is half its height, which
            // gives pill-shaped ends. With a height of 12 and a scale of one, the track is 9 high
            // with a radius of 4.
            Rectangle track = new Rectangle(0, InstallerPalette.Scale(1), Math.Max(1, Width - InstallerPalette.Scale(1)), Math.Max(InstallerPalette.Scale(5), Height - InstallerPalette.Scale(3)));
            using (GraphicsPath trackPath = InstallerPalette.RoundedRectangle(track, track.Height / 2))
            using (SolidBrush trackBrush = new SolidBrush(Color.FromArgb(229, 235, 243)))
            {
                g.FillPath(trackBrush, trackPath);
            }
            // Completed is checked before failed, and both return early, so the sliding segment is
            // never drawn over a filled bar.
            if (completed)
            {
                using (GraphicsPath path = InstallerPalette.RoundedRectangle(track, track.Height / 2))
                using (LinearGradientBrush brush = new LinearGradientBrush(track, InstallerPalette.PrimaryStart, InstallerPalette.PrimaryEnd, LinearGradientMode.Horizontal))
                {
                    g.FillPath(brush, path);
                }
                return;
            }
            if (failed)
            {
                using (GraphicsPath path = InstallerPalette.RoundedRectangle(track, track.Height / 2))
                using (LinearGradientBrush brush = new LinearGradientBrush(track, InstallerPalette.DangerStart, InstallerPalette.DangerEnd, LinearGradientMode.Horizontal))
                {
                    g.FillPath(brush, path);
                }
                return;
            }
            if (!running) return;

            // The segment is a third of the control's width but never narrower than scaled 90.
            int segmentWidth = Math.Max(InstallerPalette.Scale(90), Width / 3);
            int left = offset - segmentWidth;
            Rectangle segment = new Rectangle(left, track.Y, segmentWidth, track.Height);
            // Clipping to the track rectangle stops the segment from drawing past the bar's ends
            // while it slides in and out. ResetClip then clears the clip before the method
            // returns.
            using (Region clip = new Region(track))
            {
                g.SetClip(clip, CombineMode.Intersect);
                using (GraphicsPath path = InstallerPalette.RoundedRectangle(segment, track.Height / 2))
                using (LinearGradientBrush brush = new LinearGradientBrush(segment, InstallerPalette.PrimaryStart, InstallerPalette.PrimaryEnd, LinearGradientMode.Horizontal))
                {
                    g.FillPath(brush, path);
                }
                g.ResetClip();
            }
        }
    }
}
