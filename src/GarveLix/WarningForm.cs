/*
 * A topmost warning box whose single label fills the window with large, bold, red, centred text.
 */
using System.Drawing;
using System.Windows.Forms;

namespace GarveLix
{
    /// <summary>
    /// 置顶的告警窗口
    /// </summary>
    public class WarningForm : Form
    {
        private Label labelText = new Label();

        public WarningForm()
        {
            Text = "Warning";
            ClientSize = new Size(300, 80);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            // No close box: the main window hides it when the link is back.
            ControlBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
            labelText.Dock = DockStyle.Fill;
            labelText.TextAlign = ContentAlignment.MiddleCenter;
            labelText.ForeColor = Color.Red;
            labelText.Font = new Font(Font.FontFamily, 14, FontStyle.Bold);
            Controls.Add(labelText);
        }

        public void Show(string text)
        {
            labelText.Text = text;
            // The call without arguments resolves to the inherited parameterless Show, so this
            // overload does not call itself.
            Show();
        }
    }
}
