/*
 * Replaces the native progress bar look with a flat red bar on white, drawn in OnPaint. The bar's
 * width follows Value's share of the Minimum to Maximum range, and it is zero when Maximum does
 * not exceed Minimum.
 */
using System.Drawing;
using System.Windows.Forms;

namespace GarveLix
{
    public class CustomProgressBar : ProgressBar
    {
        private Color progressColor = Color.FromArgb(250, 0, 0); // 进度条的颜色
        private Color backgroundColor = Color.White; // 背景色

        public CustomProgressBar()
        {
            // 设置样式以确保自定义的背景色能够生效
            this.SetStyle(ControlStyles.UserPaint, true);
            // With UserPaint and AllPaintingInWmPaint set, WinForms sends all drawing through
            // OnPaint instead of the system theme.
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            
            // 绘制背景
            using (SolidBrush backgroundBrush = new SolidBrush(backgroundColor))
            {
                // Only the clip area is filled, so a partial repaint clears just that region
                // before the bar is drawn over it.
                e.Graphics.FillRectangle(backgroundBrush, e.ClipRectangle);
            }

            // 计算进度条宽度
            float progress = Maximum > Minimum ? (float)(Value - Minimum) / (Maximum - Minimum) : 0;
            // Example: Value 30, Minimum 0, Maximum 100 and Width 200 give 0.3 and a 60-pixel bar.
            int progressWidth = (int)(Width * progress);

            // 绘制进度条
            using (SolidBrush progressBrush = new SolidBrush(progressColor))
            {
                e.Graphics.FillRectangle(progressBrush, 0, 0, progressWidth, Height);
            }
        }
    }
}
