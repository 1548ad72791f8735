/*
 * Event handlers and helpers for the main window of a UPS monitor that talks to the device through
 * the shared Modbus object. The check boxes unlock register edit boxes and fill them with the last
 * values read from the device. The download and maintenance buttons validate or prepare values,
 * then clear the Modbus command queue and queue a write starting at 39990. Settings move between
 * the controls and GlobalVar.SysCfg, which ParSave writes to a JSON file and ParLoad reads back
 * into the controls. The service buttons install, start, stop or remove a Windows service through
 * WinService, and UPSInfo_Get packs register values into GlobalVar.UPSInfo, partly as bit flags.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Management;
using System.Security.Principal;

namespace WindowsApplication1
{
    using GarveLix;
    using static GarveLix.GlobalVar;

    public partial class MainForm : Form
    {
        #region  checkEdit_CheckedChanged

        /// <summary>
        /// Unlike the neighbouring register handlers, ticking this box only unlocks the edit box
        /// and leaves its text alone. Unticking it locks the box and reloads the device value from
        /// Modbus.Get_24_40013, which discards any typed edit.
        /// </summary>
        private void checkEdit40013_CheckedChanged(object sender, EventArgs e)
        {
            if (checkEdit40013.Checked)
            {
                textBase40013.ReadOnly = false;
                textBase40013.Enabled = true;
            }
            else
            {
                textBase40013.ReadOnly = true;
                textBase40013.Text = Modbus.Get_24_40013.ToString();
            }
        }

        /// <summary>
        /// Double-clicking the tray icon restores the window hidden by WindowsHide.
        /// </summary>
        private void NotifyDoubleClick(object sender, EventArgs e)
        {
            WindowsShow();
        }

        //窗口大小发生改变
        private void MainFormSizeChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Saves at once so the auto-hide choice is written to the JSON file without pressing the
        /// save button.
        /// </summary>
        private void checkEditAutoHide_Click(object sender, EventArgs e)
        {
            ParSave(false);
        }

        /// <summary>
        /// Saves immediately, like the auto-hide box, so the auto-connect choice persists at once.
        /// </summary>
        private void checkEditAutoConnect_Click(object sender, EventArgs e)
        {
            ParSave(false);
        }

        /// <summary>
        /// Periodic UI refresh. It stamps the clock, shows the battery state of charge in the tray
        /// tooltip, drives the disconnect warning window and runs the ADS loop.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            toolStripStatusLabel1.Text = DateTime.Now.ToString();
            notifyIcon1.Text = "SmartUPS\n" + Modbus.Get_37_40026_Soc.ToString() + "%";//显示托盘栏的值
            // The link counts as down when more than 5 polls in a row went unanswered, or while
            // fewer than 5 frames have been received in total. The second test also flags the link
            // just after start-up.
            if ((Modbus.UnRevCountLast > 5) || (Modbus.RevFrameCount < 5))//Disconnect
            {
                notifyIcon1.Text += "\nDisconnect!!!";
            }
            if (Modbus.UnRevCountLast == 10) //DisConnect!!!
            {
            }

            // The warning pops up only while 10 or more polls are unanswered and the user enabled
            // it, and only on multiples of 10, such as 10, 20 or 30, so it does not reappear on
            // every tick. At counts such as 13 the window is left as it is. It is hidden only when
            // the count drops below 10 or the option is off.
            if (Modbus.UnRevCountLast >= 10 && checkBoxWarningFormTop.Checked)//DisConnect!!!
            {
                if (Modbus.UnRevCountLast % 10 == 0)
                {
                    WarningFormV.Show("UPS DisConnect!!!");
                    WarningFormV.BringToFront();
                }
            }
            else
            {
                WarningFormV.Hide();
            }


            //ADS设备循环函数
            ADS_Loop();
        }

        //退出按钮
        private void Exit_Click(object sender, EventArgs e)
        {
            // Closing the form is normally turned into a hide by MainForm_FormClosing, so this
            // confirmed exit is the path that actually ends the process.
            if (MessageBox.Show("Are you sure to exit the application？", "Exit",
                MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
            {
                try
                {
                    this.Dispose();
                    notifyIcon1.Dispose();
                    this.Close();
                }
                finally
                {
                    // Runs in finally, so the process terminates even if disposing the form or
                    // tray icon throws.
                    System.Environment.Exit(0);
                }
            }
        }
        //打开界面
        private void View_Click(object sender, EventArgs e)
        {
            WindowsShow();
        }

        /// <summary>
        /// Ticking unlocks the box and preloads it with the value last read from the device, so the
        /// user edits from the current setting. Unticking only locks it and keeps whatever text is
        /// there.
        /// </summary>
        private void checkEdit40005_CheckedChanged(object sender, EventArgs e)
        {
            if (checkEdit40005.Checked)
            {
                textBase40005.ReadOnly = false;
                textBase40005.Enabled = true;
                textBase40005.Text = Modbus.Get_16_40005.ToString();
            }
            else
            {
                textBase40005.ReadOnly = true;
            }
        }

        /// <summary>
        /// Same unlock-and-preload pattern as 40005, for register 40007.
        /// </summary>
        private void checkEdit40007_CheckedChanged(object sender, EventArgs e)
        {

            if (checkEdit40007.Checked)
            {
                textBase40007.ReadOnly = false;
                textBase40007.Enabled = true;
                textBase40007.Text = Modbus.Get_18_40007.ToString();
            }
            else
            {
                textBase40007.ReadOnly = true;
            }
        }

        /// <summary>
        /// Same unlock-and-preload pattern, for register 40006.
        /// </summary>
        private void checkEdit40006_CheckedChanged(object sender, EventArgs e)
        {
            if (checkEdit40006.Checked)
            {
                textBase40006.ReadOnly = false;
                textBase40006.Enabled = true;
                textBase40006.Text = Modbus.Get_17_40006.ToString();
            }
            else
            {
                textBase40006.ReadOnly = true;
            }
        }

        /// <summary>
        /// Same unlock-and-preload pattern, for register 40008.
        /// </summary>
        private void checkEdit40008_CheckedChanged(object sender, EventArgs e)
        {
            if (checkEdit40008.Checked)
            {
                textBase40008.ReadOnly = false;
                textBase40008.Enabled = true;
                textBase40008.Text = Modbus.Get_19_40008.ToString();
            }
            else
            {
                textBase40008.ReadOnly = true;
            }
        }

        /// <summary>
        /// Same unlock-and-preload pattern, for register 40012.
        /// </summary>
        private void checkEdit40012_CheckedChanged(object sender, EventArgs e)
        {
            if (checkEdit40012.Checked)
            {
                textBase40012.ReadOnly = false;
                textBase40012.Enabled = true;
                textBase40012.Text = Modbus.Get_23_40012.ToString();
            }
            else
            {
                textBase40012.ReadOnly = true;
            }
        }

        /// <summary>
        /// Same pattern for register 40009, whose edit box is textBaseSet40009.
        /// </summary>
        private void checkEdit40009_CheckedChanged(object sender, EventArgs e)
        {
            if (checkEdit40009.Checked)
            {
                textBaseSet40009.ReadOnly = false;
                textBaseSet40009.Enabled = true;
                textBaseSet40009.Text = Modbus.Get_20_40009.ToString();
            }
            else
            {
                textBaseSet40009.ReadOnly = true;
            }
        }

        /// <summary>
        /// Same unlock-and-preload pattern, for register 40014.
        /// </summary>
        private void checkEdit40014_CheckedChanged(object sender, EventArgs e)
        {
            if (checkEdit40014.Checked)
            {
                textBase40014.ReadOnly = false;
                textBase40014.Enabled = true;
                textBase40014.Text = Modbus.Get_25_40014.ToString();
            }
            else
            {
                textBase40014.ReadOnly = true;
            }
        }

        /// <summary>
        /// Same unlock-and-preload pattern, for register 40015.
        /// </summary>
        private void checkEdit40015_CheckedChanged(object sender, EventArgs e)
        {
            if (checkEdit40015.Checked)
            {
                textBase40015.ReadOnly = false;
                textBase40015.Enabled = true;
                textBase40015.Text = Modbus.Get_26_40015.ToString();
            }
            else
            {
                textBase40015.ReadOnly = true;
            }
        }


        #endregion

        /// <summary>
        /// The id is parsed as a ushort. Values above 65535 therefore fail the parse and keep the
        /// previous node, just as empty text does.
        /// </summary>
        private void editNode_EditValueChanged(object sender, EventArgs e)
        {
            // Empty or non-numeric text, as while the id is typed, keeps the last node.
            if (UInt16.TryParse(textBoxRS485DevID.Text, out ushort node)) Modbus.gNode = node;
        }

        /// <summary>
        /// Keeps the full combo text in portName and the part inside the parentheses in portName1.
        /// For example, "USB-SERIAL CH340 (COM3)" gives "COM3". Text without parentheses does not
        /// match and is copied unchanged.
        /// </summary>
        private void COMList_EditValueChanged(object sender, EventArgs e)
        {
            portName = COMList.Text;
            portName1 = Regex.Replace(portName, @"(.*\()(.*)(\).*)", "$2");
        }

        /// <summary>
        /// Shows or hides the PC-shutdown settings to match the check box. When they are shown, all
        /// of them become visible first, and the mode handler then hides whichever of the time or
        /// SoC fields the current mode does not use. That call must stay after the Visible
        /// assignments.
        /// </summary>
        public void PCShutDownViewFlush()
        {
            if (checkEditPCShutDown.Checked)
            {
                comboBoxPcSoftCtrlMode.Visible = true;
                textEditShutTimeLen.Visible = true;
                labelShutTimeLenEx.Visible = true;
                textEditShutSoc.Visible = true;
                labelShutSocEx.Visible = true;
                comboBoxPcSoftCtrlMode_SelectedIndexChanged(this, new EventArgs());
            }
            else
            {
                comboBoxPcSoftCtrlMode.Visible = false;
                textEditShutTimeLen.Visible = false;
                labelShutTimeLenEx.Visible = false;
                textEditShutSoc.Visible = false;
                labelShutSocEx.Visible = false;
            }
        }

        /// <summary>
        /// Any change to the shutdown option reveals the save button, so the new choice can be
        /// stored, and then refreshes the dependent controls.
        /// </summary>
        private void checkEditPCShutDown_CheckedChanged(object sender, EventArgs e)
        {
            ButtonForPCShutDownSet.Visible = true;
            PCShutDownViewFlush();
        }
        /// <summary>
        /// Drives the shutdown form's per-tick logic and advances the SysInt counter once per tick.
        /// </summary>
        private void timer2_Tick(object sender, EventArgs e)
        {
            ShutDownFormV.TimerLoopWhile1S();
            SysInt++;
        }

        /// <summary>
        /// Reads settings from the JSON file into GlobalVar.SysCfg and copies them into the
        /// controls. If the file is missing, a default SYSCFG is written first. The path comes from
        /// the SysCfg object that is current before the load.
        /// </summary>
        private void ParLoad()
        {
            try
            {
                if (!GarveLix.JsonConfigManager.FileExists(GlobalVar.SysCfg.SysCfgJsonPath))
                    GarveLix.JsonConfigManager.SaveToFile(new GarveLix.SYSCFG(), GlobalVar.SysCfg.SysCfgJsonPath);
                // Any exception from the file step is swallowed, and the SysCfg already in memory
                // is then used to fill the controls.
                GlobalVar.SysCfg = GarveLix.JsonConfigManager.LoadFromFile<GarveLix.SYSCFG>(GlobalVar.SysCfg.SysCfgJsonPath);
            }
            catch
            {
            }

            textEditShutTimeLen.Text = GlobalVar.SysCfg.textEditShutTimeLen;
            textEditShutSoc.Text = GlobalVar.SysCfg.textEditShutSoc;
            textBoxRS485DevID.Text = GlobalVar.SysCfg.textBoxRS485DevID;
            textBoxAppBatPath.Text = GlobalVar.SysCfg.textBoxAppBatPath;
            textBoxAppBatPar.Text = GlobalVar.SysCfg.textBoxAppBatPar;
            textBoxADS_IPAddr.Text = GlobalVar.SysCfg.textBoxADS_IPAddr;
            textBoxADS_Port.Text = GlobalVar.SysCfg.textBoxADS_Port;
            textBoxADS_VarPre.Text = GlobalVar.SysCfg.textBoxADS_VarPre;
            textBoxADSAMSNetID.Text = GlobalVar.SysCfg.textBoxADS_AMSNetID;
            // int.Parse sits outside the try, so a stored mode that is not an integer throws out
            // of ParLoad, and therefore out of ParSave as well.
            comboBoxPcSoftCtrlMode.SelectedIndex = int.Parse(GlobalVar.SysCfg.comboBoxPcSoftCtrlMode);
            comboBoxBuad.Text = GlobalVar.SysCfg.comboBoxBuad;
            comboBoxComCheckBit.Text = GlobalVar.SysCfg.comboBoxComCheckBit;
            // ParSave stores booleans with bool.ToString, giving "True" or "False". Any other
            // stored text, including "1", loads as unchecked.
            checkEditPcShutDownCanel.Checked = GlobalVar.SysCfg.checkEditPcShutDownCanel == "True" ? true : false;
            checkEditIsNeedRunMessage.Checked = GlobalVar.SysCfg.checkEditIsNeedRunMessage == "True" ? true : false;
            checkEditPCShutDown.Checked = GlobalVar.SysCfg.checkEditPCShutDown == "True" ? true : false;
            checkEditAutoHide.Checked = GlobalVar.SysCfg.checkEditAutoHide == "True" ? true : false;
            checkEditAutoConnect.Checked = GlobalVar.SysCfg.checkEditAutoConnect == "True" ? true : false;
            checkBoxADS_Enable.Checked = GlobalVar.SysCfg.checkBoxADS_Enable == "True" ? true : false;
            checkBoxJsonInfo_Enable.Checked = GlobalVar.SysCfg.checkBoxJsonInfo_Enable == "True" ? true : false;
            checkBoxWarningFormTop.Checked = GlobalVar.SysCfg.checkBoxWarningFormTop == "True" ? true : false;
            textBoxAppLogPath.Text = GlobalVar.SysCfg.textBoxAppLogPath;
            textBoxJsoninfo_Path.Text = GlobalVar.SysCfg.textBoxJsoninfo_Path;
        }

        /// <summary>
        /// Copies every setting control into GlobalVar.SysCfg, writes the file, then reloads it
        /// through ParLoad. Re-entering the values through the controls can fire their change
        /// handlers. The Default argument is not read here.
        /// </summary>
        private void ParSave(bool Default)
        {
            GlobalVar.SysCfg.textEditShutTimeLen = textEditShutTimeLen.Text;
            GlobalVar.SysCfg.textEditShutSoc = textEditShutSoc.Text;
            GlobalVar.SysCfg.textBoxRS485DevID = textBoxRS485DevID.Text;
            GlobalVar.SysCfg.textBoxAppBatPath = textBoxAppBatPath.Text;
            GlobalVar.SysCfg.textBoxAppBatPar = textBoxAppBatPar.Text;
            GlobalVar.SysCfg.textBoxAppLogPath = textBoxAppLogPath.Text;

            GlobalVar.SysCfg.textBoxADS_VarPre = textBoxADS_VarPre.Text;
            GlobalVar.SysCfg.textBoxADS_IPAddr = textBoxADS_IPAddr.Text;
            GlobalVar.SysCfg.textBoxADS_Port = textBoxADS_Port.Text;
            GlobalVar.SysCfg.textBoxADS_AMSNetID = textBoxADSAMSNetID.Text;
            GlobalVar.SysCfg.comboBoxPcSoftCtrlMode = comboBoxPcSoftCtrlMode.SelectedIndex.ToString();
            GlobalVar.SysCfg.comboBoxBuad = comboBoxBuad.Text;
            GlobalVar.SysCfg.comboBoxComCheckBit = comboBoxComCheckBit.Text;
            GlobalVar.SysCfg.checkEditPCShutDown = checkEditPCShutDown.Checked.ToString();
            GlobalVar.SysCfg.checkEditPcShutDownCanel = checkEditPcShutDownCanel.Checked.ToString();
            GlobalVar.SysCfg.checkEditIsNeedRunMessage = checkEditIsNeedRunMessage.Checked.ToString();
            GlobalVar.SysCfg.checkEditAutoHide = checkEditAutoHide.Checked.ToString();
            GlobalVar.SysCfg.checkEditAutoConnect = checkEditAutoConnect.Checked.ToString();
            GlobalVar.SysCfg.checkBoxADS_Enable = checkBoxADS_Enable.Checked.ToString();
            GlobalVar.SysCfg.checkBoxJsonInfo_Enable = checkBoxJsonInfo_Enable.Checked.ToString();
            GlobalVar.SysCfg.checkBoxWarningFormTop = checkBoxWarningFormTop.Checked.ToString();
            GlobalVar.SysCfg.textBoxJsoninfo_Path = textBoxJsoninfo_Path.Text;

            GarveLix.JsonConfigManager.SaveToFile<GarveLix.SYSCFG>(GlobalVar.SysCfg, GlobalVar.SysCfg.SysCfgJsonPath);
            ParLoad();
        }

        /// <summary>
        /// Shows the message of any exception from saving or reloading instead of letting it escape
        /// the click handler.
        /// </summary>
        private void ParSaveButton_Click(object sender, EventArgs e)
        {
            try
            {
                ParSave(false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Index 1 selects shutdown by remaining SoC and shows the SoC field. Every other index,
        /// including -1 when nothing is selected, selects the time-based mode. The cancel check box
        /// is visible in both cases.
        /// </summary>
        private void comboBoxPcSoftCtrlMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            switch (comboBoxPcSoftCtrlMode.SelectedIndex)
            {
                case 1:
                    {
                        textEditShutTimeLen.Visible = false;
                        textEditShutSoc.Visible = true;
                        labelShutSocEx.Visible = true;
                        labelShutTimeLenEx.Visible = false;
                        checkEditPcShutDownCanel.Visible = true;
                        break;
                    }
                default:
                    {
                        textEditShutTimeLen.Visible = true;
                        textEditShutSoc.Visible = false;
                        labelShutSocEx.Visible = false;
                        labelShutTimeLenEx.Visible = true;
                        checkEditPcShutDownCanel.Visible = true;
                        break;
                    }
            }
        }

        /// <summary>
        /// Installs the service if it is absent and starts it, then saves the settings. Every
        /// exception is swallowed, so a failed install at start-up is silent apart from the success
        /// message not appearing.
        /// </summary>
        private void InstallServiceOnStart()
        {
            try
            {
                if (!GarveLix.WinService.IsServiceExisted(serviceName))
                {
                    GarveLix.WinService.InstallService(serviceFilePath);
                    if (GarveLix.WinService.IsServiceExisted(serviceName))
                        GarveLix.WinService.ServiceStart(serviceName);
                    MessageBox.Show("Install service success");
                }
                // Runs whether or not the service was just installed, so an already existing
                // service is started on each call.
                GarveLix.WinService.ServiceStart(serviceName);
                ParSave(true);
            }
            catch
            {
            }
        }

        //隐藏窗口
        public void WindowsHide()
        {
            WindowState = FormWindowState.Minimized;
            notifyIcon1.Visible = true;
            this.Hide();
        }

        /// <summary>
        /// Setting TopMost to true and then false raises the window above others without pinning it
        /// on top.
        /// </summary>
        public void WindowsShow()
        {
            this.Visible = true;
            notifyIcon1.Visible = true;
            WindowState = FormWindowState.Normal;
            TopMost = true;//设置在最前面显示
            TopMost = false;
        }

        //关闭监听
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cancelling the close keeps the application running in the tray. The window's close
            // button therefore never exits, and only Exit_Click does.
            addMessage("Minimized");
            e.Cancel = true;
            WindowsHide();
        }

        //关闭监听
        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            notifyIcon1.Dispose();
            addMessage("Exit!!!");
        }

        /// <summary>
        /// Runs the user's pre-shutdown batch file with its arguments and waits for it to finish.
        /// It returns false for an empty path or any exception, and true once the process has
        /// exited.
        /// </summary>
        private bool ExecBatBeforeShutDown()
        {
            if (textBoxAppBatPath.Text == "")
                return false;
            try
            {
                Process p1 = new Process();
                p1.StartInfo.FileName = textBoxAppBatPath.Text;
                p1.StartInfo.Arguments = textBoxAppBatPar.Text;
                p1.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                p1.StartInfo.CreateNoWindow = false;
                // This second assignment overrides the Hidden style set just above, so the process
                // starts with a normal window.
                p1.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                p1.Start();
                // Polls every 20 ms until the process exits, which blocks the calling thread for
                // the whole run.
                while (!p1.HasExited)
                {
                    Thread.Sleep(20);
                }
                p1.Dispose();
                return true;
            }
            catch
            {
                return false;
            }
        }

        #region ValueChange Methods

        /// <summary>
        /// Stores "1" or "0" straight into SysCfg. ParSave later overwrites this field with "True"
        /// or "False" from the check box.
        /// </summary>
        private void checkEditPcShutDownCanel_CheckedChanged(object sender, EventArgs e)
        {
            if (checkEditPcShutDownCanel.Checked)
                GlobalVar.SysCfg.checkEditPcShutDownCanel = "1";
            else
                GlobalVar.SysCfg.checkEditPcShutDownCanel = "0";
        }
        /// <summary>
        /// Packs the two combo selections into one register word. The ComPar2 index goes into bits
        /// 12 and up, and the baud index goes into the low bits. For example, index 2 and index 5
        /// give (2 &lt;&lt; 12) | 5 = 0x2005 = 8197. With no selection, SelectedIndex is -1, which
        /// the unchecked cast turns into 0xFFFF.
        /// </summary>
        private ushort GetComParToSet()
        {
            ushort Par = 0;
            ushort value;
            value = (ushort)comboBoxComPar2.SelectedIndex;//0~3  00 01 10 11
            Par = (ushort)(value << 12);
            value = (ushort)comboBoxBuadPar.SelectedIndex;//0~7  000 001 .. 111
            Par |= value;
            return Par;
        }

        /// <summary>
        /// The register value is computed once, at the moment the box is ticked, from the current
        /// combo selections. The combos are enabled only afterwards, and later changes to them are
        /// not written to Set14_40003 by this handler.
        /// </summary>
        private void checkEdit40003_CheckedChanged(object sender, EventArgs e)
        {
            if (checkEdit40003.Checked)
            {
                Modbus.Set14_40003 = GetComParToSet();
                comboBoxComPar2.Enabled = true;
                comboBoxBuadPar.Enabled = true;
            }
            else
            {
                comboBoxComPar2.Enabled = false;
                comboBoxBuadPar.Enabled = false;
            }
        }

        #endregion

        #region Button Methods
        /// <summary>
        /// Checks twelve register fields, showing a message for each bad one, then shows a final
        /// message and stops if any failed. Only after confirmation does it copy the values to
        /// Modbus and queue a single write starting at 39990.
        /// </summary>
        private void buttonDownLoad_ItemClick(object sender, EventArgs e)
        {
            bool[] isMatch = new bool[12];
            /*input*/
            Regex reg1 = new Regex(@"^([1-9]?[0-9]|100)$");
            if (!reg1.IsMatch(textBaseSet40010.Text))
            {
                MessageBox.Show("Please enter a legal number");
            }
            // The pattern just applied accepts whole numbers from 0 to 100 with no leading zeros,
            // so "07" and "101" fail.
            isMatch[0] = reg1.IsMatch(textBaseSet40010.Text);
            // This pattern accepts exactly 0 to 65535 without leading zeros, one branch per digit
            // range, for example 65530 to 65535 via 6553[0-5].
            reg1 = new Regex(@"^([0-9]|[1-9][0-9][0-9]{0,2}|[1-5][0-9]{4}|6([0-4][0-9]{3}|5([0-4][0-9]{2}|5([0-2][0-9]|3[0-5]))))$");
            if (!reg1.IsMatch(textBaseSet40011.Text))
            {
                MessageBox.Show("Please enter a legal number");
            }
            isMatch[1] = reg1.IsMatch(textBaseSet40011.Text);
            isMatch[2] = true;
            // Slot 2 is always treated as valid. Register 40013 is tested against the 0 to 65535
            // pattern but shows no message of its own, only the final one.
            isMatch[3] = reg1.IsMatch(textBase40013.Text);

            /*output*/
            reg1 = new Regex(@"^[0-2]$");
            if (!reg1.IsMatch(textBase40005.Text))
            {
                MessageBox.Show("Please enter a legal number ");
            }
            // 40005 must be 0, 1 or 2.
            isMatch[4] = reg1.IsMatch(textBase40005.Text);

            reg1 = new Regex(@"^([0-9]|[1-9][0-9][0-9]{0,2}|[1-5][0-9]{4}|6([0-4][0-9]{3}|5([0-4][0-9]{2}|5([0-2][0-9]|3[0-5]))))$");
            if (!reg1.IsMatch(textBase40007.Text))
            {
                MessageBox.Show("Please enter a legal number ");
            }
            isMatch[5] = reg1.IsMatch(textBase40007.Text);

            reg1 = new Regex(@"^([0-9]|[1-9][0-9][0-9]{0,2}|[1-5][0-9]{4}|6([0-4][0-9]{3}|5([0-4][0-9]{2}|5([0-2][0-9]|3[0-5]))))$");
            if (!reg1.IsMatch(textBase40006.Text))
            {
                MessageBox.Show("Please enter a legal number  ");
            }
            isMatch[6] = reg1.IsMatch(textBase40006.Text);

            reg1 = new Regex(@"^[0-1]$");
            if (!reg1.IsMatch(textBase40008.Text))
            {
                MessageBox.Show("Please enter a legal number");
            }
            // The 0/1 pattern is reused for 40008, 40012, 40009 and 40014.
            isMatch[7] = reg1.IsMatch(textBase40008.Text);
            if (!reg1.IsMatch(textBase40012.Text))
            {
                MessageBox.Show("Please enter a legal number");
            }
            isMatch[8] = reg1.IsMatch(textBase40012.Text);
            if (!reg1.IsMatch(textBaseSet40009.Text))
            {
                MessageBox.Show("Please enter a legal number");
            }
            isMatch[9] = reg1.IsMatch(textBaseSet40009.Text);
            if (!reg1.IsMatch(textBase40014.Text))
            {
                MessageBox.Show("Please enter a legal number");
            }
            isMatch[10] = reg1.IsMatch(textBase40014.Text);
            reg1 = new Regex(@"^([1-9]?[0-9]|100)$");

            if (!reg1.IsMatch(textBase40015.Text))
            {
                MessageBox.Show("Please enter a legal number");
            }
            // 40015 reuses the 0 to 100 pattern.
            isMatch[11] = reg1.IsMatch(textBase40015.Text);

            for (ushort i = 0; i < isMatch.Length; i++)
            {
                if (!isMatch[i])
                {
                    MessageBox.Show("Please enter a legal number");
                    return;
                }
            }
            if (MessageBox.Show("Are you sure to Set parameters", "Warning",
                MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
            {
                DisplayUpdataConfig();
                // The pending command queue is emptied before the write is added, so only this
                // write is queued afterwards.
                Modbus.MBClearCmd();
                Modbus.MBAddCmd(39990, 16);
            }
        }

        #endregion

        #region MaintenanceFormV Button Below

        /// <summary>
        /// Loads the displayed values into Modbus first, then sets 39991 to 1 and 39992 to 0, so
        /// the queued write from 39990 carries them. The queue is cleared before the write is
        /// added.
        /// </summary>
        private void buttonRestartUPS_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Are you sure to restart UPS", "Warning",
                MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
            {
                DisplayUpdataConfigModbusData();
                Modbus.Set2_39991 = 1;
                Modbus.Set3_39992 = 0;
                Modbus.MBClearCmd();
                Modbus.MBAddCmd(39990, 16);
            }
        }

        /// <summary>
        /// Only raises Modbus.IsNeedFactoryReset after refreshing the Modbus data. No command is
        /// queued here.
        /// </summary>
        private void buttonFactoryreset_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Are you sure to restore factory settings", "Warning",
                MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
            {
                DisplayUpdataConfigModbusData();
                Modbus.IsNeedFactoryReset = true;
            }
        }
        #endregion

        #region Service Button

        /// <summary>
        /// Shows a message as a side effect when the process lacks the Administrator role, so
        /// callers just return on false.
        /// </summary>
        private static bool IsAdministrator()
        {
            WindowsIdentity current = WindowsIdentity.GetCurrent();
            WindowsPrincipal windowsPrincipal = new WindowsPrincipal(current);
            if (!windowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator))
            {
                System.Windows.Forms.MessageBox.Show("Please Run as administrator");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Reinstalls the service: it removes an existing one, installs it, starts it if
        /// registration succeeded, and saves the settings. On any exception it stops and removes
        /// whatever got registered, so a failed attempt leaves no service behind. The success
        /// message appears only when nothing threw.
        /// </summary>
        private void buttonServiceInstall_Click(object sender, EventArgs e)
        {
            if (!IsAdministrator())
            {
                return;
            }
            try
            {
                if (GarveLix.WinService.IsServiceExisted(serviceName))
                {
                    GarveLix.WinService.UninstallService(serviceFilePath);
                }
                GarveLix.WinService.InstallService(serviceFilePath);
                if (GarveLix.WinService.IsServiceExisted(serviceName))
                    GarveLix.WinService.ServiceStart(serviceName);
                ParSave(true);
            }
            catch
            {
                MessageBox.Show("Install Servics Failed!");
                if (GarveLix.WinService.IsServiceExisted(serviceName))
                {
                    GarveLix.WinService.ServiceStop(serviceName);
                    GarveLix.WinService.UninstallService(serviceFilePath);
                }
                return;
            }
            MessageBox.Show("Install service success");
        }

        /// <summary>
        /// Starts the service only if it exists. Otherwise it does nothing, without a message.
        /// </summary>
        private void buttonServiceStart_Click(object sender, EventArgs e)
        {
            if (!IsAdministrator())
            {
                return;
            }
            if (GarveLix.WinService.IsServiceExisted(serviceName))
                GarveLix.WinService.ServiceStart(serviceName);

        }

        /// <summary>
        /// Stop and uninstall each swallow their own exceptions, so uninstall is still attempted if
        /// stopping fails. Success is reported only when the service is confirmed absent
        /// afterwards.
        /// </summary>
        private void buttonServiceUninstall_Click(object sender, EventArgs e)
        {
            if (!IsAdministrator())
            {
                return;
            }
            if (GarveLix.WinService.IsServiceExisted(serviceName))
            {
                try
                {
                    GarveLix.WinService.ServiceStop(serviceName);
                }
                catch
                {

                }
                try
                {
                    GarveLix.WinService.UninstallService(serviceFilePath);
                }
                catch
                {
                }
            }
            if (!GarveLix.WinService.IsServiceExisted(serviceName))
                MessageBox.Show("UnInstall service success");
        }

        /// <summary>
        /// Stops the service only if it exists, with no message on success or absence.
        /// </summary>
        private void buttonServiceStop_Click(object sender, EventArgs e)
        {
            if (!IsAdministrator())
            {
                return;
            }
            if (GarveLix.WinService.IsServiceExisted(serviceName))
                GarveLix.WinService.ServiceStop(serviceName);
        }


        #endregion

        /// <summary>
        /// Runs the serial driver installer by its bare file name, which is looked up relative to
        /// the working directory. It waits for the installer to exit, and any failure to start it
        /// is ignored.
        /// </summary>
        private void buttonInstallComDriver_Click(object sender, EventArgs e)
        {
            try
            {
                Process p1 = new Process();
                p1.StartInfo.FileName = "CH341SER.EXE";
                p1.StartInfo.Arguments = "";
                p1.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                p1.StartInfo.CreateNoWindow = false;
                p1.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                p1.Start();
                while (!p1.HasExited)
                {
                    Thread.Sleep(20);

                }
            }
            catch
            {
            }
        }
        #region Before-Shut PC
        private void buttonAppBatSave_Click(object sender, EventArgs e)
        {
            ParSave(false);
        }

        /// <summary>
        /// Puts the default script path, in embedded quotes, into the box and runs it at once. The
        /// new path is not saved until ParSave runs.
        /// </summary>
        private void buttonAppBatSetDefault_Click(object sender, EventArgs e)
        {
            textBoxAppBatPath.Text = "\"C:\\SmartUPS\\AppBat.bat\"";
            ExecBatBeforeShutDown();
        }

        private void buttonAppBatTestRun_Click(object sender, EventArgs e)
        {
            ExecBatBeforeShutDown();
        }
        #endregion

        /// <summary>
        /// Creates 100 ToolTip objects in ToolTips and attaches help text to the first 12, one per
        /// register label. The counter i picks consecutive slots, so adding a line uses the next
        /// slot, up to 100.
        /// </summary>
        private void AddToolTip()
        {
            uint i = 0;
            for (i = 0; i < 100; i++) ToolTips[i] = new ToolTip();
            {
                i = 0;
                ToolTips[i++].SetToolTip(label40003, "Address：40003\r\nOxPMRB:P:01 No Check 02 ODD 03 EVEN M:0 RTU R:Rev B:01-6 9600 19200 \r\n38400 57600 76800 115200 \r\nDefault：1start 1stop 8data nocheck 115200");
                ToolTips[i++].SetToolTip(label40005, "Address：40005\r\nStop DC_OUT Decision basis type\r\n0x00：Indicates no decision, and the PC mode continuously outputs DC_ OUT\r\n0x01：Time control mode, similar to knob T\r\n0x02：Current control mode, similar to knob I\r\nDefault：0x02");
                ToolTips[i++].SetToolTip(label40006, "Address：40006\r\n 40006 Select DC_ OUT decision is time control mode,\r\nTime gear setting similar to rotary switch\r\nRange：0~300S\r\nDefaut：60s\r\n");
                ToolTips[i++].SetToolTip(label40007, "Address：40007\r\nCurrent mode current threshold\r\n40005 Select DC_ OUT decision is current control mode,\r\nCurrent value to stop DC_OUT\r\nRange：100~1000mA\r\nDefaut：200mA");
                ToolTips[i++].SetToolTip(label40008, "Address：40008\r\nDev.Pst(2.9)Signal effective level type\r\n0：From high level to low level\r\n1：From low level to high level\r\nDefaut：0");
                ToolTips[i++].SetToolTip(label40009, "Address：40009\r\nSW(2.6)Control decision type,\r\n0：Based on percentage of remaining power\r\n1：According to the set delay time\r\nDefaut：1");
                ToolTips[i++].SetToolTip(label40010, "Address：40010\r\nSW(2.6)Action residual power value,\r\nPower value (percentage) of PC Shutdown\r\nRange：0~100%\r\nDefault： 70%");
                ToolTips[i++].SetToolTip(label40011, "Address：40011\r\nTime from UPS power failure to computer shutdown\r\nRange：0~300S\r\nDefault：20S");
                ToolTips[i++].SetToolTip(label40012, "Address：40012\r\nSW(2.6)Signal effective level type\r\n0：When there is no action, the OD door is suspended,\r\nand the port voltage changes from high to low during action\r\n1：When there is no action, the OD gate is connected to UOut,\r\nand the port voltage is changed from low to high\r\nDefaut：0");
                ToolTips[i++].SetToolTip(label40013, "Address：40013\r\nSW(2.6)Action duration\r\nRange：0~65535 s\r\nDefault：2S");
                ToolTips[i++].SetToolTip(label40014, "Address：40014\r\nThe UPS calls again during the shutdown process,\r\nbut the load is not completely shut down.\r\n0：After the load shutdown is completed,\r\ndelay 5 seconds DC_ OUT output agai;\r\n1：No response,after load shutdown DC_ OUT still has no output\r\nDefaut：0");
                ToolTips[i++].SetToolTip(label40015, "Address：40015\r\nDC_ OUT output condition: capacitance power threshold\r\nRange：0%~100%，\r\nDefaut：30%");
            }
        }

        /// <summary>
        /// Copies live register values into GlobalVar.UPSInfo for the rest of the program.
        /// UPSOutput is first set from 39993, and its bits 0 to 3 are then overwritten by the
        /// status registers below.
        /// </summary>
        private void UPSInfo_Get()
        {
            GlobalVar.UPSInfo.UPSBatterySOC = Modbus.Get_37_40026_Soc;
            GlobalVar.UPSInfo.UPSVolIn = Modbus.Get_27_40016_VolI;
            GlobalVar.UPSInfo.UPSVolOut = Modbus.Get_29_40018_VolO;
            GlobalVar.UPSInfo.UPSCurrent = Modbus.Get_30_40019_Current;
            GlobalVar.UPSInfo.UPSOutput = Modbus.Get_4_39993;
            GlobalVar.UPSInfo.UPSChargState = Modbus.Get_38_40027;
            // Bits 0 and 1 of UPSInput mirror whether 40033 and 40034 equal 1. The other bits keep
            // their previous values.
            if (Modbus.Get_44_40033 == 1)
            {
                GlobalVar.UPSInfo.UPSInput |= (1 << 0);
            }
            else
                GlobalVar.UPSInfo.UPSInput &= ~(1u << 0);

            if (Modbus.Get_45_40034 == 1)
            {
                GlobalVar.UPSInfo.UPSInput |= (1 << 1);
            }
            else
                GlobalVar.UPSInfo.UPSInput &= ~(1u << 1);


            // Bit 0 is set only when 40028 equals 3, and bits 1 to 3 when 40029 to 40031 equal 1.
            // For example, 40028 = 3 and 40029 = 1, with the rest 0, on a base of 0 give UPSOutput
            // = 3.
            if (Modbus.Get_39_40028 == 3)
                GlobalVar.UPSInfo.UPSOutput |= (1 << 0);
            else
                GlobalVar.UPSInfo.UPSOutput &= ~(1u << 0);
            if (Modbus.Get_40_40029 == 1)
                GlobalVar.UPSInfo.UPSOutput |= (1 << 1);
            else
                GlobalVar.UPSInfo.UPSOutput &= ~(1u << 1);
            if (Modbus.Get_41_40030 == 1)
                GlobalVar.UPSInfo.UPSOutput |= (1 << 2);
            else
                GlobalVar.UPSInfo.UPSOutput &= ~(1u << 2);
            if (Modbus.Get_42_40031 == 1)
                GlobalVar.UPSInfo.UPSOutput |= (1 << 3);
            else
                GlobalVar.UPSInfo.UPSOutput &= ~(1u << 3);
        }
    }
}
