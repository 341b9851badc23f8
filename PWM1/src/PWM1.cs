/*
 * Draws one period of a pulse waveform inside a group box, with a label under each part. Each
 * property setter stores its value and calls Invalidate, so the next paint shows the new width,
 * texts or colour. ValueOn sets the high part's width in pixels within a fixed 255-pixel period.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PWM1
{
    public class PWM1 : GroupBox
    {
        private int ton;
        private int toff;
        private string tonText;
        private string toffText;
        private Color color = Color.Red;
        private System.ComponentModel.IContainer components = null;

        public PWM1()
        {
            InitializeComponent();
        }

        public string TonTEXT
        {
            get
            {
                return tonText;
            }
            set
            {
                tonText = value;
                this.Invalidate();
            }
        }

        public string ToffTEXT
        {
            get
            {
                return toffText;
            }
            set
            {
                toffText = value;
                this.Invalidate();
            }
        }

        public int ValueOn
        {
            get
            {
                return ton;
            }
            set
            {
                ton = value;
                this.Invalidate();
            }
        }

        public int ValueOff
        {
            get
            {
                return toff;
            }
            set
            {
                toff = value;
                this.Invalidate();
            }
        }

        public Color Culoare
        {
            get
            {
                return color;
            }
            set
            {
                color = value;
                this.Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);
            Point pt = new Point();
            pt.X = 55;
            pt.Y = 75;
            // The pen and the font are made on every paint and disposed at the end.
            Pen p = new Pen(color, 1);
            // From (55,75) the trace runs low to x=85, rises to y=25, stays high for ton pixels,
            // falls back to y=75, runs low to x=340 and then rises again, so the period ends 255
            // pixels after x=85.
            pe.Graphics.DrawLine(p, pt.X, pt.Y, pt.X + 30, pt.Y);
            pe.Graphics.DrawLine(p, pt.X + 30, pt.Y, pt.X + 30, pt.Y - 50);
            pe.Graphics.DrawLine(p, pt.X + 30, pt.Y - 50, pt.X + 30 + ton, pt.Y - 50);
            pe.Graphics.DrawLine(p, pt.X + 30 + ton, pt.Y - 50, pt.X + 30 + ton, pt.Y);
            pe.Graphics.DrawLine(p, pt.X + 30 + ton, pt.Y, pt.X + 30 + 255, pt.Y);
            pe.Graphics.DrawLine(p, pt.X + 30 + 255, pt.Y, pt.X + 30 + 255, pt.Y - 50);
            Font f = new Font("Microsoft Sans Serif", 9, FontStyle.Regular);
            pe.Graphics.DrawString(tonText, f, Brushes.Blue, 10, 80);
            // The off label sits at x=105+ton, but once that passes 230 (ton above 125) it is
            // fixed at 250. For example, ton=100 gives x=205, and ton=200 gives 250.
            if (pt.X + 50 + ton > 230)
                pe.Graphics.DrawString(toffText, f, Brushes.Blue, 250, 80);
            else
                pe.Graphics.DrawString(toffText, f, Brushes.Blue, pt.X + 50 + ton, 80);
            f.Dispose();
            p.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            // The container is disposed only on explicit disposal, not during finalization.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
    }
}
