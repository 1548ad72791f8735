// Stand-in for Sunny.UI, a WinForms control set. Only what the main window uses: a light with
// two states and a battery gauge, each drawn plainly.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Sunny.UI
{
    public enum UILightState { On, Off }

    public class UILight : Control
    {
        private UILightState state = UILightState.Off;

        protected override Size DefaultSize => new Size(20, 20);

        public UILightState State
        {
            get { return state; }
            set { state = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            using (SolidBrush brush = new SolidBrush(state == UILightState.On ? Color.LimeGreen : Color.Silver))
                e.Graphics.FillEllipse(brush, 1, 1, Width - 3, Height - 3);
        }
    }

    /// <summary>Battery gauge: Power (0-100) is the filled share, drawn in ForeColor.</summary>
    public class UIBattery : Control
    {
        private int power;

        public Color ColorEmpty { get; set; } = Color.Gray;
        public Color ColorDanger { get; set; } = Color.Red;
        public Color ColorSafe { get; set; } = Color.LimeGreen;

        public int Power
        {
            get { return power; }
            set { power = Math.Max(0, Math.Min(100, value)); Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.DrawRectangle(Pens.Black, 0, 0, Width - 7, Height - 1);
            e.Graphics.FillRectangle(Brushes.Black, Width - 6, Height / 3, 5, Height / 3);
            using (SolidBrush brush = new SolidBrush(ForeColor))
                e.Graphics.FillRectangle(brush, 2, 2, (Width - 10) * power / 100, Height - 4);
        }
    }
}
