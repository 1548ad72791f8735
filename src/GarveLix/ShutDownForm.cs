/*
 * Shows a topmost countdown before the PC shuts down, with the remaining seconds, the SOC
 * threshold and a progress bar. The main window drives it once a second: SetDelayTimeSoc supplies
 * the delay and SOC, and TimerLoopWhile1S counts down. The count runs only while IsShow is true
 * and the user has not cancelled. The form is hidden rather than closed, so a single instance
 * keeps its count between showings.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GarveLix
{
    /// <summary>
    /// 断电关机倒计时窗口
    /// </summary>
    public class ShutDownForm : Form
    {
        /// <summary>
        /// 用户按了取消，倒计时停止
        /// </summary>
        public bool IsCancleShutDown = false;
        /// <summary>
        /// Nothing in this class sets this field; the countdown advances only while it is true.
        /// </summary>
        public bool IsShow = false;
        /// <summary>
        /// 剩余秒数
        /// </summary>
        public UInt16 UPSShutDown_TimeForTimeDelay = 0xFFFF;
        /// <summary>
        /// 总延时秒数
        /// </summary>
        public UInt16 UPSShutDownTime_TotalForTime = 0xFFFF;
        public Label labelWarning = new Label();
        private Label labelTime = new Label();
        private CustomProgressBar progressBarTime = new CustomProgressBar();
        private Button buttonCancel = new Button();
        private UInt16 ShutDownSoc;

        public ShutDownForm()
        {
            Text = "PC ShutDown";
            ClientSize = new Size(360, 150);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            // No close box: the main window hides the form with CloseForm and shows it again.
            ControlBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
            labelTime.SetBounds(12, 12, 336, 24);
            progressBarTime.SetBounds(12, 42, 336, 24);
            labelWarning.SetBounds(12, 72, 336, 24);
            labelWarning.ForeColor = Color.Red;
            buttonCancel.SetBounds(136, 108, 88, 28);
            buttonCancel.Text = "Cancel";
            buttonCancel.Click += buttonCancel_Click;
            Controls.AddRange(new Control[] { labelTime, progressBarTime, labelWarning, buttonCancel });
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // Nothing in this class clears the flag, so once cancelled, this instance's countdown
            // stays stopped.
            IsCancleShutDown = true;
            ShowTime();
        }

        /// <summary>
        /// 每秒由主界面调用：新的延时重新开始倒计时，相同的延时继续计时
        /// </summary>
        public void SetDelayTimeSoc(UInt16 delay, UInt16 soc)
        {
            ShutDownSoc = soc;
            // Only a changed delay restarts the count: 60 followed by 60 keeps counting down,
            // while 60 followed by 90 resets to 90. Because both fields start at 0xFFFF, any first
            // delay other than 65535 starts a fresh count.
            if (delay != UPSShutDownTime_TotalForTime)
            {
                UPSShutDownTime_TotalForTime = delay;
                UPSShutDown_TimeForTimeDelay = delay;
            }
            ShowTime();
        }

        /// <summary>
        /// 倒计时一秒，只在窗口显示且未取消时计时
        /// </summary>
        public void TimerLoopWhile1S()
        {
            // The count stops at 0 instead of wrapping past zero.
            if (IsShow && !IsCancleShutDown && UPSShutDown_TimeForTimeDelay > 0) UPSShutDown_TimeForTimeDelay--;
            ShowTime();
        }

        public void CloseForm()
        {
            Hide();
        }

        private void ShowTime()
        {
            labelTime.Text = IsCancleShutDown ? "ShutDown Cancelled" : "PC ShutDown After " + UPSShutDown_TimeForTimeDelay + "S  (SOC < " + ShutDownSoc + "%)";
            // Math.Max keeps the maximum at 1 or more when the total delay is 0, and Math.Min
            // keeps the value within the maximum.
            progressBarTime.Maximum = Math.Max(1, (int)UPSShutDownTime_TotalForTime);
            progressBarTime.Value = Math.Min(UPSShutDown_TimeForTimeDelay, UPSShutDownTime_TotalForTime);
            progressBarTime.Invalidate();
        }
    }
}
