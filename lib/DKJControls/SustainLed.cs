/*
 * Draws a round lamp that lights in ColorOn when Blink is called and falls back to ColorOff when a
 * WinForms timer ticks. Every change of colour or state invalidates the control, so OnPaint
 * redraws it from _IsOn. Repeated Blinks restart the timer, so a burst of calls keeps the lamp
 * lit.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DKJControls
{
    /// <summary>
    /// A round lamp: Blink lights it in ColorOn, and it goes dark (ColorOff) after a short sustain.
    /// </summary>
    public class SustainLed : Control
    {
        private Color _ColorOn = Color.Lime;
        private Color _ColorOff = Color.DarkGreen;
        private bool _IsOn;
        private Timer _Sustain = new Timer();

        public SustainLed()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer, true);
            // The sustain: the lamp stays lit for 100 ms after the last Blink.
            _Sustain.Interval = 100;
            _Sustain.Tick += new EventHandler(Sustain_Tick);
        }

        public Color ColorOn
        {
            get { return _ColorOn; }
            set { _ColorOn = value; Invalidate(); }
        }

        public Color ColorOff
        {
            get { return _ColorOff; }
            set { _ColorOff = value; Invalidate(); }
        }

        public void Blink()
        {
            _IsOn = true;
            // Stop before Start restarts the countdown, since Start on a running WinForms Timer
            // leaves its countdown where it was.
            _Sustain.Stop();
            _Sustain.Start();
            Invalidate();
        }

        private void Sustain_Tick(object sender, EventArgs e)
        {
            // Stopped on its first tick, so the timer fires once per Blink.
            _Sustain.Stop();
            _IsOn = false;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            // Inset by one pixel and shrunk by three so the 1-pixel outline fits inside the client
            // area; a 20 by 20 control gets a 17 by 17 ellipse at 1,1.
            Rectangle lamp = new Rectangle(1, 1, Width - 3, Height - 3);
            using (Brush brush = new SolidBrush(_IsOn ? _ColorOn : _ColorOff))
            {
                e.Graphics.FillEllipse(brush, lamp);
            }
            e.Graphics.DrawEllipse(Pens.DimGray, lamp);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The timer is created in the field initializer, so this control owns it and
                // disposes it.
                _Sustain.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
