/*
 * Part of the main window that polls a UPS over a Modbus serial link and drives both the display
 * and the PC's own shutdown. kernelTimer_Tick runs the cycle: it calls Modbus.MBRefresh, and only
 * when that reports a connected status does ConfigUpdataDisplay copy the Get_ registers into
 * labels, lights and the battery gauge. Incoming serial data is passed to Modbus.MBDataReceive
 * from the port's event, so the Modbus register fields are the state shared between the receive
 * path and the timer. The same tick also runs a shutdown state machine built on IsPowerLostFirst,
 * IsNeedShowShutDownForm, IsNeedShutDown and ShutDownFormV, which ends in ShutDownPC.
 * DisplayUpdataConfig and DisplayUpdataConfigModbusData fill the Set registers, either from the
 * form's edit boxes or from the last values read.
 */
#define RuntimeCheck
using Sunny.UI;
using System;
using System.Windows.Forms;
using GarveLix;
using TwinCAT.Ads;
using System.Diagnostics;
using System.Management;
using System.Drawing;
namespace WindowsApplication1
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Maps the last polled registers onto the form's controls. It is called from
        /// kernelTimer_Tick only after MBRefresh reports a connection, so every value shown here
        /// comes from the most recent poll.
        /// </summary>
        private void ConfigUpdataDisplay()
        {
            // A hidden window skips the whole refresh. This includes the error logging below, so
            // abnormal-start entries are only written while the form is visible.
            if (!this.Visible)return;
//ERROR:UPS Abnormal start
            if ((Modbus.Get_12_40001 & 0xff) == 0x01)
            {
                // Both abnormal-start checks share the UPSAbnormalStartLog counter. The
                // post-increment compare lets the first 15 hits, counted across both cases
                // together, reach the error log, and later hits are dropped.
                if (UPSAbnormalStartLog++ < 15) GlobalVar.writeErrorLog("ERROR:UPS Abnormal start!!!!!!");
            }
            //ERROR:UPS Abnormal Restart
            if ((Modbus.Get_12_40001 & 0xff) == 0x002)
            {
                if (UPSAbnormalStartLog++ < 15) GlobalVar.writeErrorLog("ERROR:UPS Abnormal Restart !!!!!!");
            }


            // Version words are split into three fields: the top nibble in hex, bits 8 to 11 in
            // hex, and the low byte in decimal. For example, 0x1203 gives "HW: 1.2.3". The low
            // byte shown here is the same byte the abnormal-start checks above test for 1 and 2.
            toolStripStatusLabel2.Text = "HW: " + (Modbus.Get_12_40001 >> 12).ToString("X") + "." + ((Modbus.Get_12_40001 & 0x0f00) >> 8).ToString("X") + "." + (Modbus.Get_12_40001 & 0xff).ToString("D");
            toolStripStatusLabel4.Text = "SW: " + (Modbus.Get_13_40002 >> 12).ToString("X") + "." + ((Modbus.Get_13_40002 & 0x0f00) >> 8).ToString("X") + "." + (Modbus.Get_13_40002 & 0xff).ToString("D");
            // Register 39993 is a bit field. Bits 0x0020, 0x0040, 0x0080 and 0x0100 each drive one
            // label and one light, and each bit is tested on its own.
            if ((Modbus.Get_4_39993 & 0x0020) > 0)
            {
                labelPowerControl1.Text = "P1O:On";
                uiLightPWC1.State = UILightState.On;
            }
            else
            {
                labelPowerControl1.Text = "P1O:Off";
                uiLightPWC1.State = UILightState.Off;
            }
            if ((Modbus.Get_4_39993 & 0x0040) > 0)
            {
                labelPowerControl2.Text = "P2O:On";
                uiLightPWC2.State = UILightState.On;
            }
            else
            {
                labelPowerControl2.Text = "P2O:Off";
                uiLightPWC2.State = UILightState.Off;
            }
            if ((Modbus.Get_4_39993 & 0x0080) > 0)
            {
                labelPowerControlM.Text = "PCPU:On";
                uiLightPWCM.State = UILightState.On;
            }
            else
            {
                labelPowerControlM.Text = "PCPU:Off";
                uiLightPWCM.State = UILightState.Off;
            }
            if ((Modbus.Get_4_39993 & 0x0100) > 0)
            {
                labelPowerControlCharg.Text = "PCharg:On";
                uiLightPWCCharg.State = UILightState.On;
            }
            else
            {
                labelPowerControlCharg.Text = "PCharg:Off";
                uiLightPWCCharg.State = UILightState.Off;
            }

            // Refreshes the read-back boxes on the settings panel before the live measurements are
            // shown.
            DisplayUpdataConfigForSet();
            VIV.Text = Modbus.Get_27_40016_VolI.ToString() + "mV";
            VOV.Text = Modbus.Get_29_40018_VolO.ToString() + "mV";
            COV.Text = Modbus.Get_30_40019_Current.ToString() + "mA";
            // Millivolts times milliamps gives microwatts, and dividing by 1000 gives milliwatts.
            // For example, 12000 mV × 500 mA = 6,000,000, and after the division this is shown as
            // 6000mW.
            int power = Modbus.Get_29_40018_VolO * Modbus.Get_30_40019_Current;
            power /= 1000;
            // The unit type is derived from the ratio of power to register 40020. With register
            // 40020 at 2000 and power at 6000, 6000 > 4000 gives UPSVer 2. A power of 4000 or less
            // gives 1.
            if (power > Modbus.Get_31_40020 * 2) UPSVer = 2;
            else UPSVer = 1;
            if (UPSVer == 2)
            {
                // A type 2 unit forces shutdown mode index 2 and locks the box, so
                // kernelTimer_Tick runs the mode 2 branch whatever the user had chosen.
                comboBoxPcSoftCtrlMode.Enabled = false;
                comboBoxPcSoftCtrlMode.SelectedIndex = 2;
            }
            else
            {
                // Once a type 2 unit has locked the mode, the saved setting comes back and the box
                // is enabled again. A mode the user picks is kept.
                if (!comboBoxPcSoftCtrlMode.Enabled)
                {
                    comboBoxPcSoftCtrlMode.Enabled = true;
                    comboBoxPcSoftCtrlMode.SelectedIndex = Convert.ToUInt16(GlobalVar.SysCfg.comboBoxPcSoftCtrlMode);
                }
            }
            PowerV.Text = power.ToString() + "mW";

            CA.Text = Modbus.Get_32_40021.ToString() + "mV";
            // Values outside 0 to 2 leave the previous text in place rather than clearing it. The
            // same holds for the control-state chain below for values above 6.
            if (Modbus.Get_33_40022 == 0) ControlMode.Text = "ForEver";
            else if (Modbus.Get_33_40022 == 1) ControlMode.Text = "TimeControl";
            else if (Modbus.Get_33_40022 == 2) ControlMode.Text = "CurrentControl";
            TimeRemain.Text = Modbus.Get_34_40023.ToString() + "S";
            CA3.Text = Modbus.Get_35_40024.ToString() + "mA";
            if (Modbus.Get_36_40025 == 0) LabelControlState.Text = "Init";
            else if (Modbus.Get_36_40025 == 1) LabelControlState.Text = "Normal";
            else if (Modbus.Get_36_40025 == 2) LabelControlState.Text = "WaitSendSignal";
            else if (Modbus.Get_36_40025 == 3) LabelControlState.Text = "StartSendSignal";
            else if (Modbus.Get_36_40025 == 4) LabelControlState.Text = "WaitPowerOff";
            else if (Modbus.Get_36_40025 == 5) LabelControlState.Text = "PowerOff";
            else if (Modbus.Get_36_40025 == 6) LabelControlState.Text = "WaitForPowerOnAgain";
            //bat
            if (Modbus.Get_38_40027 == 0)
            {
                {
                    labelChargeState.Text = "No charg";
                }
            }
            else if (Modbus.Get_38_40027 == 1)
            {
                {
                    labelChargeState.Text = "Charging";
                }
            }
            else if (Modbus.Get_38_40027 == 2)
            {
                {
                    labelChargeState.Text = "Discharging";
                }
            }
            else if (Modbus.Get_38_40027 == 3)
            {
                {
                    labelChargeState.Text = "Charg Fault";
                }
            }
            else if (Modbus.Get_38_40027 == 4)
            {
                {
                    labelChargeState.Text = "Balance Fault";
                }
            }
            else if (Modbus.Get_38_40027 == 5)
            {
                {
                    labelChargeState.Text = "No Bat";
                }
            }
            else
            {
                {
                    labelChargeState.Text = "NULL";
                }
                 
            }
            // The temperature register carries an offset of 1000. For example, 1025 is shown as
            // 25℃ and 990 as -10℃.
            Text_TempInBox.Text = (Modbus.Get_46_40035 - 1000).ToString() + "℃";
            uiBattery2.Power = Modbus.Get_37_40026_Soc;
            labelBatterySoc.Text = "SOC:" + Modbus.Get_37_40026_Soc.ToString() + "%";
            // The alarm light turns on for a value of exactly 3. The other indicator lights below
            // turn on only for exactly 1.
            if (Modbus.Get_39_40028 == 3) stateIndicatorComponent_DOAlarm.State = UILightState.On;
            else stateIndicatorComponent_DOAlarm.State = UILightState.Off;
            if (Modbus.Get_40_40029 == 1) stateIndicatorComponent_DOBatMode.State = UILightState.On;
            else stateIndicatorComponent_DOBatMode.State = UILightState.Off;
            if (Modbus.Get_41_40030 == 1) stateIndicatorComponent_DOBatReady.State = UILightState.On;
            else stateIndicatorComponent_DOBatReady.State = UILightState.Off;
            if (Modbus.Get_42_40031 == 1) stateIndicatorComponentDO_SW.State = UILightState.On;
            else stateIndicatorComponentDO_SW.State = UILightState.Off;
            if (Modbus.Get_44_40033 == 1) stateIndicatorComponentDIBatstart.State = UILightState.On;
            else stateIndicatorComponentDIBatstart.State = UILightState.Off;
            if (Modbus.Get_45_40034 == 1) stateIndicatorComponentDI_DevPSts.State = UILightState.On;
            else stateIndicatorComponentDI_DevPSts.State = UILightState.Off;
        }
        /// <summary>
        /// Builds the values to be written back to the UPS. For each editable register, a checked
        /// box sends the typed text and an unchecked one resends the last read value, so unchanged
        /// registers keep their current value. Convert.ToUInt16 throws on empty, non-numeric or
        /// over-65535 text, which leaves the Set registers after that point unchanged.
        /// </summary>
        private void DisplayUpdataConfig()
        {
            if (checkEdit40009.Checked) Modbus.Set20_40009 = Convert.ToUInt16(textBaseSet40009.Text);
            else Modbus.Set20_40009 = Modbus.Get_20_40009;
            if (checkEdit40010.Checked) Modbus.Set21_40010 = Convert.ToUInt16(textBaseSet40010.Text);
            else Modbus.Set21_40010 = Modbus.Get_21_40010;
            if (checkEdit40011.Checked) Modbus.Set22_40011 = Convert.ToUInt16(textBaseSet40011.Text);
            else Modbus.Set22_40011 = Modbus.Get_22_40011;
            if (checkEdit40005.Checked) Modbus.Set16_40005 = Convert.ToUInt16(textBase40005.Text);
            else Modbus.Set16_40005 = Modbus.Get_16_40005;
            if (checkEdit40006.Checked) Modbus.Set17_40006 = Convert.ToUInt16(textBase40006.Text);
            else Modbus.Set17_40006 = Modbus.Get_17_40006;
            if (checkEdit40007.Checked) Modbus.Set18_40007 = Convert.ToUInt16(textBase40007.Text);
            else Modbus.Set18_40007 = Modbus.Get_18_40007;
            if (checkEdit40008.Checked) Modbus.Set19_40008 = Convert.ToUInt16(textBase40008.Text);
            else Modbus.Set19_40008 = Modbus.Get_19_40008;
            if (checkEdit40012.Checked) Modbus.Set23_40012 = Convert.ToUInt16(textBase40012.Text);
            else Modbus.Set23_40012 = Modbus.Get_23_40012;
            if (checkEdit40013.Checked) Modbus.Set24_40013 = Convert.ToUInt16(textBase40013.Text);
            else Modbus.Set24_40013 = Modbus.Get_24_40013;
            if (checkEdit40014.Checked) Modbus.Set25_40014 = Convert.ToUInt16(textBase40014.Text);
            else Modbus.Set25_40014 = Modbus.Get_25_40014;
            if (checkEdit40015.Checked) Modbus.Set26_40015 = Convert.ToUInt16(textBase40015.Text);
            else Modbus.Set26_40015 = Modbus.Get_26_40015;
            // The 40003 value comes from GetComParToSet instead of a text box.
            if (checkEdit40003.Checked) Modbus.Set14_40003 = GetComParToSet();
            else Modbus.Set14_40003 = Modbus.Get_14_40003;
            // Unlike DisplayUpdataConfigModbusData, this path forces 40004 to 1 and clears 39991
            // and 39992 instead of echoing the read values. All other registers from 39993 on are
            // mirrored from the last read.
            Modbus.Set15_40004 = 1;
            Modbus.Set2_39991 = 0;
            Modbus.Set3_39992 = 0;
            Modbus.Set4_39993 = Modbus.Get_4_39993;
            Modbus.Set5_39994 = Modbus.Get_5_39994;
            Modbus.Set6_39995 = Modbus.Get_6_39995;
            Modbus.Set7_39996 = Modbus.Get_7_39996;
            Modbus.Set8_39997 = Modbus.Get_8_39997;
            Modbus.Set9_39998 = Modbus.Get_9_39998;
            Modbus.Set10_39999 = Modbus.Get_10_39999;
            Modbus.Set11_40000 = Modbus.Get_11_40000;
            Modbus.Set12_40001 = Modbus.Get_12_40001;
            Modbus.Set13_40002 = Modbus.Get_13_40002;
            Modbus.Set27_40017 = Modbus.Get_27_40016_VolI;
            Modbus.Set28_40018 = Modbus.Get_28_40017;
            Modbus.Set29_40019 = Modbus.Get_29_40018_VolO;
            Modbus.Set30_40020 = Modbus.Get_30_40019_Current;
            Modbus.Set31_40021 = Modbus.Get_31_40020;
            Modbus.Set32_40022 = Modbus.Get_32_40021;
            Modbus.Set33_40023 = Modbus.Get_33_40022;
            Modbus.Set34_40024 = Modbus.Get_34_40023;
            Modbus.Set35_40025 = Modbus.Get_35_40024;
            Modbus.Set36_40026 = Modbus.Get_36_40025;
            Modbus.Set37_40027 = Modbus.Get_37_40026_Soc;
            Modbus.Set38_40028 = Modbus.Get_38_40027;
            Modbus.Set39_40029 = Modbus.Get_39_40028;
            Modbus.Set40_40030 = Modbus.Get_40_40029;
            Modbus.Set41_40031 = Modbus.Get_41_40030;
            Modbus.Set42_40032 = Modbus.Get_42_40031;
            Modbus.Set43_40033 = Modbus.Get_43_40032;
            Modbus.Set44_40034 = Modbus.Get_44_40033;
            Modbus.Set45_40035 = Modbus.Get_45_40034;
            Modbus.Set46_40036 = Modbus.Get_46_40035;
            Modbus.Set47_40037 = Modbus.Get_47_40036;
        }
        /// <summary>
        /// Fills the read-only boxes with the latest read values. An editable base box is refreshed
        /// only while its checkbox is unchecked, so text the user is typing into a checked box is
        /// not overwritten on each poll.
        /// </summary>
        private void DisplayUpdataConfigForSet()
        {
            textEditGet40005.Text = Modbus.Get_16_40005.ToString();
            textEditGet40006.Text = Modbus.Get_17_40006.ToString();
            textEditGet40007.Text = Modbus.Get_18_40007.ToString();
            textEditGet40008.Text = Modbus.Get_19_40008.ToString();
            textEditGet40009.Text = Modbus.Get_20_40009.ToString();

            textEditGet40010.Text = Modbus.Get_21_40010.ToString();
            textEditGet40011.Text = Modbus.Get_22_40011.ToString();
            textEditGet40012.Text = Modbus.Get_23_40012.ToString();
            textEditGet40013.Text = Modbus.Get_24_40013.ToString();
            textEditGet40014.Text = Modbus.Get_25_40014.ToString();

            textEditGet40015.Text = Modbus.Get_26_40015.ToString();
            // Register 40003 is shown as four hex digits. For example, 26 is shown as "001A".
            textEditComparForRead.Text = Modbus.Get_14_40003.ToString("X4");
            //上次的设定基准
            if (!checkEdit40009.Checked) textBaseSet40009.Text = Modbus.Get_20_40009.ToString();
            if (!checkEdit40010.Checked) textBaseSet40010.Text = Modbus.Get_21_40010.ToString();
            if (!checkEdit40011.Checked) textBaseSet40011.Text = Modbus.Get_22_40011.ToString();
            if (!checkEdit40005.Checked) textBase40005.Text = Modbus.Get_16_40005.ToString();
            if (!checkEdit40006.Checked) textBase40006.Text = Modbus.Get_17_40006.ToString();
            if (!checkEdit40007.Checked) textBase40007.Text = Modbus.Get_18_40007.ToString();
            if (!checkEdit40008.Checked) textBase40008.Text = Modbus.Get_19_40008.ToString();
            if (!checkEdit40012.Checked) textBase40012.Text = Modbus.Get_23_40012.ToString();
            if (!checkEdit40013.Checked) textBase40013.Text = Modbus.Get_24_40013.ToString();
            if (!checkEdit40014.Checked) textBase40014.Text = Modbus.Get_25_40014.ToString();
            if (!checkEdit40015.Checked) textBase40015.Text = Modbus.Get_26_40015.ToString();
        }
        /// <summary>
        /// Copies every read register, including 39990, 39991, 39992 and 40004, into its Set
        /// counterpart with no values taken from the form.
        /// </summary>
        private void DisplayUpdataConfigModbusData()
        {
            Modbus.Set1_39990 = Modbus.Get_1_39990;
            Modbus.Set16_40005 = Modbus.Get_16_40005;
            Modbus.Set17_40006 = Modbus.Get_17_40006;
            Modbus.Set18_40007 = Modbus.Get_18_40007;
            Modbus.Set19_40008 = Modbus.Get_19_40008;
            Modbus.Set20_40009 = Modbus.Get_20_40009;
            Modbus.Set21_40010 = Modbus.Get_21_40010;
            Modbus.Set22_40011 = Modbus.Get_22_40011;
            Modbus.Set23_40012 = Modbus.Get_23_40012;
            Modbus.Set24_40013 = Modbus.Get_24_40013;
            Modbus.Set25_40014 = Modbus.Get_25_40014;
            Modbus.Set26_40015 = Modbus.Get_26_40015;
            Modbus.Set2_39991 = Modbus.Get_2_39991;
            Modbus.Set3_39992 = Modbus.Get_3_39992;
            Modbus.Set4_39993 = Modbus.Get_4_39993;
            Modbus.Set5_39994 = Modbus.Get_5_39994;
            Modbus.Set6_39995 = Modbus.Get_6_39995;
            Modbus.Set7_39996 = Modbus.Get_7_39996;
            Modbus.Set8_39997 = Modbus.Get_8_39997;
            Modbus.Set9_39998 = Modbus.Get_9_39998;
            Modbus.Set10_39999 = Modbus.Get_10_39999;
            Modbus.Set11_40000 = Modbus.Get_11_40000;
            Modbus.Set12_40001 = Modbus.Get_12_40001;
            Modbus.Set13_40002 = Modbus.Get_13_40002;
            Modbus.Set14_40003 = Modbus.Get_14_40003;
            Modbus.Set15_40004 = Modbus.Get_15_40004;
            Modbus.Set27_40017 = Modbus.Get_27_40016_VolI;
            Modbus.Set28_40018 = Modbus.Get_28_40017;
            Modbus.Set29_40019 = Modbus.Get_29_40018_VolO;
            Modbus.Set30_40020 = Modbus.Get_30_40019_Current;
            Modbus.Set31_40021 = Modbus.Get_31_40020;
            Modbus.Set32_40022 = Modbus.Get_32_40021;
            Modbus.Set33_40023 = Modbus.Get_33_40022;
            Modbus.Set34_40024 = Modbus.Get_34_40023;
            Modbus.Set35_40025 = Modbus.Get_35_40024;
            Modbus.Set36_40026 = Modbus.Get_36_40025;
            Modbus.Set37_40027 = Modbus.Get_37_40026_Soc;
            Modbus.Set38_40028 = Modbus.Get_38_40027;
            Modbus.Set39_40029 = Modbus.Get_39_40028;
            Modbus.Set40_40030 = Modbus.Get_40_40029;
            Modbus.Set41_40031 = Modbus.Get_41_40030;
            Modbus.Set42_40032 = Modbus.Get_42_40031;
            Modbus.Set43_40033 = Modbus.Get_43_40032;
            Modbus.Set44_40034 = Modbus.Get_44_40033;
            Modbus.Set45_40035 = Modbus.Get_45_40034;
            Modbus.Set46_40036 = Modbus.Get_46_40035;
            Modbus.Set47_40037 = Modbus.Get_47_40036;
        }
        /// <summary>
        /// Zeroes every Get register. kernelTimer_Tick calls this before reconnecting, so until new
        /// data arrives the display reads as zero. For example, SOC 0 gives the empty battery
        /// colour and the version shows 0.0.0.
        /// </summary>
        private void ClearRe()
        {
            Modbus.Get_1_39990 = 0;
            Modbus.Get_16_40005 = 0;
            Modbus.Get_17_40006 = 0;
            Modbus.Get_18_40007 = 0;
            Modbus.Get_19_40008 = 0;
            Modbus.Get_20_40009 = 0;
            Modbus.Get_21_40010 = 0;
            Modbus.Get_22_40011 = 0;
            Modbus.Get_23_40012 = 0;
            Modbus.Get_24_40013 = 0;
            Modbus.Get_25_40014 = 0;
            Modbus.Get_26_40015 = 0;
            Modbus.Get_2_39991 = 0;
            Modbus.Get_3_39992 = 0;
            Modbus.Get_4_39993 = 0;
            Modbus.Get_5_39994 = 0;
            Modbus.Get_6_39995 = 0;
            Modbus.Get_7_39996 = 0;
            Modbus.Get_8_39997 = 0;
            Modbus.Get_9_39998 = 0;
            Modbus.Get_10_39999 = 0;
            Modbus.Get_11_40000 = 0;
            Modbus.Get_12_40001 = 0;
            Modbus.Get_13_40002 = 0;
            Modbus.Get_14_40003 = 0;
            Modbus.Get_15_40004 = 0;
            Modbus.Get_27_40016_VolI = 0;
            Modbus.Get_28_40017 = 0;
            Modbus.Get_29_40018_VolO = 0;
            Modbus.Get_30_40019_Current = 0;
            Modbus.Get_31_40020 = 0;
            Modbus.Get_32_40021 = 0;
            Modbus.Get_33_40022 = 0;
            Modbus.Get_34_40023 = 0;
            Modbus.Get_35_40024 = 0;
            Modbus.Get_36_40025 = 0;
            Modbus.Get_37_40026_Soc = 0;
            Modbus.Get_38_40027 = 0;
            Modbus.Get_39_40028 = 0;
            Modbus.Get_40_40029 = 0;
            Modbus.Get_41_40030 = 0;
            Modbus.Get_42_40031 = 0;
            Modbus.Get_43_40032 = 0;
            Modbus.Get_44_40033 = 0;
            Modbus.Get_45_40034 = 0;
            Modbus.Get_46_40035 = 0;
            Modbus.Get_47_40036 = 0;
        }
        private void serialPortX_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            // SerialPort raises DataReceived on a worker thread, so the received data reaches the
            // Modbus fields while kernelTimer_Tick reads them on the UI thread.
            Modbus.MBDataReceive();
        }
        /// <summary>
        /// Returns true on both paths. When ExecBatBeforeShutDown returns true, the method returns
        /// straight away without starting a shutdown or closing the form.
        /// </summary>
        private bool ShutDownPC()
        {
            if (ExecBatBeforeShutDown()){
                return true;
            }
            // Windows shutdown.exe: -s powers off, -c sets the comment shown to users, and -t 5
            // waits 5 seconds. The tray icon is disposed before the form so it does not stay in
            // the notification area.
            Process.Start("c:/windows/system32/shutdown.exe", "-s -c UPS-PP -t 5");
            this.notifyIcon1.Dispose();
            this.Dispose();
            this.Close();
            return true;
        }
        /// <summary>
        /// An empty, 0, non-numeric or over-65535 entry gives 10. A typed 65535 equals the "no
        /// delay chosen" marker used in kernelTimer_Tick.
        /// </summary>
        private void UPSShutDown_TimeForTimeDelayGet()
        {
            if (textEditShutTimeLen.Text == "") UPSShutDown_TimeForTimeDelay = 10;
            else if (UInt16.TryParse(textEditShutTimeLen.Text, out ushort delay) && delay > 0) UPSShutDown_TimeForTimeDelay = delay;
            else UPSShutDown_TimeForTimeDelay = 10;
            if (UPSShutDown_TimeForTimeDelay == 0) UPSShutDown_TimeForTimeDelay = 10;
        }
        /// <summary>
        /// Main periodic handler, with SystemTick1s counting its calls. In order, it handles
        /// first-show and auto-hide, periodic JSON and log output, link warnings, auto-reconnect,
        /// polling and display, and then the shutdown decision. The shutdown part reads
        /// IsNeedShutDown only after every branch that can set or clear it has run.
        /// </summary>
        private void kernelTimer_Tick(object sender, EventArgs e)
        {
            SystemTick1s++;
            // Shows the window while the incremented counter is below 1. After that, InitHideFirst
            // makes the auto-hide happen once, so a window the user reopens later is not hidden
            // again.
            if (SystemTick1s < 1 )
            {
                WindowsShow();
                
            }
            else
            {
                if (InitHideFirst) 
                {
                    if (checkEditAutoHide.Checked) WindowsHide();
                    InitHideFirst = false;
                }
            }
            // The UPS info file is saved on every fifth tick while the JSON option is checked.
            if (checkBoxJsonInfo_Enable.Checked)
                if (SystemTick1s % 5 == 0)
                {
                    GlobalVar.UPSInfo.SaveToFile();
                }
            UPSInfo_Get();
            // Once more than 10 frames have been sent, zero frames received raises the COM port
            // warning. Any received frame hides it.
            if (Modbus.SendFrameCount > 10)
            {
                if (Modbus.RevFrameCount == 0)
                {
                    labelWarning.Text = "Check Port:1.UPS COM Driver 2.UPS is Ok 3.COMPort Select is correct";
                    labelWarning.ForeColor = Color.Red;
                    labelWarning.Visible = true;
                }
                else
                {
                   
                    labelWarning.Text = "--";
                    labelWarning.ForeColor = System.Drawing.Color.Red;
                    labelWarning.Visible = false;
                }
            }
            // On even ticks the run log is written and the service is checked. This check shares
            // labelWarning with the COM warning, so on these ticks it can replace or hide that
            // message. Exceptions from the service lookup are swallowed.
            if (SystemTick1s % 2 == 0)
            {
                WriteRunLog();
                try
                {
                    if (WinService.IsServiceExisted(serviceName) == false)
                    {
                        labelWarning.Text = "Warning: To Install Service in App administrator mode";
                        labelWarning.ForeColor = System.Drawing.Color.Red;
                        labelWarning.Visible = true;

                    }
                    else
                    {
                        if(labelWarning.Visible == true) 
                        {
                            labelWarning.Visible = false;
                            labelWarning.Text = "";
                        }
                    }
                }
                catch { };
            }
            // Counts ticks since the last good refresh, and a Connect or ConnectIsOk status below
            // resets it to 0. With auto-connect on, a reconnect happens at 5, 10, 15 and so on
            // ticks without a good refresh. When auto-baud is "YES", each reconnect also advances
            // ComParIndex to the next port setting.
            Modbus.UnRevCountLast++;
            if (checkEditAutoConnect.Checked)
                if (Modbus.UnRevCountLast >= 5)
                    if ((Modbus.UnRevCountLast %5) == 0)
                    {
                        if (comboBoxAutoBuad.Text == "YES") ComParIndex++;
                        ClearRe();
                        DisableConnect();
                        addMessage("Connection interrupt");
                        uiImageButtonConnect.BackgroundImage = global::GarveLix.Properties.Resources.C2;
                        EnableConnect();
                    }
            // Only the two connected statuses refresh the display. Every other status leaves the
            // labels as they were and lets UnRevCountLast keep growing.
            switch (Modbus.MBRefresh())
            {
                case (short)GarveLix.Modbus.MBStatus.Connect:
                case (short)GarveLix.Modbus.MBStatus.ConnectIsOk:
                    Modbus.UnRevCountLast = 0;
                    ConfigUpdataDisplay();
                    break;
                case (short)GarveLix.Modbus.MBStatus.StartConnect:
                case (short)GarveLix.Modbus.MBStatus.NextWrite:
                case (short)GarveLix.Modbus.MBStatus.UnConnect:
                default:
                    break;
            }
            // NeedChangeToConnect is a one-shot flag: it is reported and the icon is switched
            // once, then it is cleared so the message is not repeated each tick.
            if (Modbus.NeedChangeToConnect == 1)
            {
                addMessage("Connected");
                uiImageButtonConnect.BackgroundImage = global::GarveLix.Properties.Resources.C1;
                Modbus.NeedChangeToConnect = 0;
            }
            if (this.Visible) toolStripStatusLabel5.Text = "T:" + Modbus.SendFrameCount.ToString() + "  R:" + Modbus.RevFrameCount.ToString();
            // Read every tick. Empty or non-numeric text keeps the last node.
            if (UInt16.TryParse(textBoxRS485DevID.Text, out ushort node)) Modbus.gNode = node;
            // The gauge colour uses bands: SOC 15 or lower is empty, 16 to 30 is danger, and above
            // 30 is safe. For example, 20 gives the danger colour.
            if (Modbus.Get_37_40026_Soc <= 15)
            {
                uiBattery2.ForeColor = uiBattery2.ColorEmpty;
            }
            else if (Modbus.Get_37_40026_Soc <= 30)
            {
                uiBattery2.ForeColor = uiBattery2.ColorDanger;
            }
            else uiBattery2.ForeColor = uiBattery2.ColorSafe;
            if (checkEditPCShutDown.Checked)
            {
                if (comboBoxPcSoftCtrlMode.Visible == false) comboBoxPcSoftCtrlMode.Visible = true;
                // The shutdown logic needs register 39994 to be at least 5. Below that, neither
                // the trigger nor the reset branch runs.
                if (Modbus.Get_5_39994 >= 5)
                {

                    // The trigger is either a low input (below 10000 mV) or a latched loss, as
                    // long as control mode 40022 is not 0, or control state 4 while in mode 2.
                    // IsPowerLostFirst uses 100 for armed, 1 for loss seen but not logged, and 0
                    // for logged. While it is 1, the trigger stays true even if the voltage
                    // recovers.
                    if (((Modbus.Get_27_40016_VolI < 10000 || IsPowerLostFirst == 1) && Modbus.Get_33_40022 != 0) ||
                        (Modbus.Get_36_40025 == 4 && comboBoxPcSoftCtrlMode.SelectedIndex == 2))
                    {                       
                        if (IsPowerLostFirst == 100)
                        {
                            IsPowerLostFirst = 1;
                        }
                           
                        switch (comboBoxPcSoftCtrlMode.SelectedIndex)
                        {
                            // Mode 0 is a timed shutdown. The delay is read from the text box only
                            // while it still holds the 65535 marker, so it is fixed once chosen.
                            case 0:
                                UPSShutDown_TimeType = 1;
                                IsNeedShowShutDownForm = true;
                                if (UPSShutDown_TimeForTimeDelay == 65535)
                                {
                                    UPSShutDown_TimeForTimeDelayGet();
                                }
                                break;
                            // Mode 1 defaults the delay to 3600 when none is set. Shutdown comes
                            // from the SOC threshold below and not from the dialog countdown.
                            case 1:
                                UPSShutDown_TimeType = 2;
                                IsNeedShowShutDownForm = true;
                                if (UPSShutDown_TimeForTimeDelay == 65535)
                                {
                                    UPSShutDown_TimeForTimeDelay = 3600;
                                }
                                // Mode 1 shuts down once SOC is below the typed threshold.
                                // Non-numeric text sets no threshold.
                                if (Int32.TryParse(textEditShutSoc.Text, out int shutSoc) && Modbus.Get_37_40026_Soc < shutSoc)
                                {
                                    IsNeedShutDown = true;
                                }
                                break;
                            case 2:
                            default:

                                UPSShutDown_TimeType = 3;
                                
                                // In mode 2 the dialog appears once control state reaches 2 with a
                                // non-zero control mode. The delay is re-read from the text box on
                                // every such tick.
                                if (Modbus.Get_36_40025 >= 2 && Modbus.Get_33_40022 != 0)
                                {
                                    IsNeedShowShutDownForm = true;
                                    UPSShutDown_TimeForTimeDelayGet();
                                    if (UPSShutDown_TimeForTimeDelay == 65535)
                                    {
                                        UPSShutDown_TimeForTimeDelayGet();
                                         
                                    }
                                }

                                if (!ShutDownFormV.IsCancleShutDown)
                                {
                                    // Control state 4 or higher requests shutdown. The mode 2 case
                                    // in the switch below still holds this off until the dialog
                                    // countdown reaches 0.
                                    if (Modbus.Get_36_40025 >= 4 && Modbus.Get_33_40022 != 0)
                                    {
                                        IsNeedShutDown = true;
                                    }
                                  
                                    if (Modbus.Get_33_40022 != 0)
                                        ShutDownFormV.labelWarning.Text = " ";
                                    else
                                        ShutDownFormV.labelWarning.Text = "UPS Mode Swtich Is In <ForEver>";
                                }
                             
                                break;
                        }
                    }
                    else
                    {
                        // With no trigger, the latch is re-armed. A cancel from either the
                        // checkbox or the dialog hides the dialog, drops any pending shutdown and
                        // restores the 65535 no-delay marker.
                        IsPowerLostFirst = 100;
                        if (checkEditPcShutDownCanel.Checked || ShutDownFormV.IsCancleShutDown)
                        {
                            IsNeedShowShutDownForm = false;
                            IsNeedShutDown = false;
                            UPSShutDown_TimeForTimeDelay = 65535;
                            ShutDownFormV.IsCancleShutDown = false;

                        }
                    }
                }
            }
            // This runs on every tick, whether or not the PC shutdown option is checked or a
            // trigger occurred.
            switch (comboBoxPcSoftCtrlMode.SelectedIndex)
            {
                case 0:
                        if (ShutDownFormV.UPSShutDown_TimeForTimeDelay ==  0)
                        {
                            IsNeedShutDown = true;
                        }
                    break;
                case 1:
                    // Mode 1 keeps the cancel checkbox checked, so the reset branch above clears
                    // the dialog whenever the trigger ends.
                    checkEditPcShutDownCanel.Checked = true;
                    break;
                case 2:
                    // Mode 2 resets on control state 1, or on an input of at least 16000 mV with
                    // cancel checked. Because the trigger level is below 10000, an input around
                    // 12000 mV neither triggers nor resets.
                    if (Modbus.Get_36_40025 == 1 || (Modbus.Get_27_40016_VolI >= 16000 && checkEditPcShutDownCanel.Checked))
                    {
                        IsNeedShowShutDownForm = false;
                        IsNeedShutDown = false;
                        UPSShutDown_TimeForTimeDelay = 65535;
                        ShutDownFormV.IsCancleShutDown = false;
                        IsPowerLostFirst = 100;
                    }
                    // A running dialog countdown vetoes shutdown in mode 2. This means state 4
                    // alone shuts down only after the countdown reaches 0.
                    if (ShutDownFormV.UPSShutDown_TimeForTimeDelay > 0)
                    {
                        IsNeedShutDown = false;
                    }
                    break;
            }
            
            //Query shutdown or not.
            if (IsNeedShowShutDownForm)
            if(IsPowerLostFirst == 1)
            {
                IsPowerLostFirst = 0;
                Log = "PC To ShutDown When Vol:" + Modbus.Get_27_40016_VolI.ToString() + "mV After" + UPSShutDown_TimeForTimeDelay.ToString() + "S";
                addMessage(Log);
            }
            // The delay and SOC threshold are pushed to the dialog every tick. Non-numeric SOC
            // text shows as 0.
            UInt16.TryParse(textEditShutSoc.Text, out ushort soc);
            ShutDownFormV.SetDelayTimeSoc(UPSShutDown_TimeForTimeDelay, soc);
            // The dialog is shown once and then brought to front on every tick. When it is no
            // longer needed, it is closed and its cancel flag is cleared, so the next event starts
            // fresh.
            if (IsNeedShowShutDownForm)
            {
                if (!ShutDownFormV.IsShow)
                {
                    ShutDownFormV.Show();
                    ShutDownFormV.IsShow = true;
                }
                ShutDownFormV.BringToFront();
            }
            else
            {
                if (ShutDownFormV.IsShow)
                {
                    ShutDownFormV.IsCancleShutDown = false;
                    ShutDownFormV.CloseForm();
                    ShutDownFormV.IsShow = false;
                }
            }
            // Outside mode 2, a dialog cancel blocks shutdown unless control mode 40022 is 1.
            if (comboBoxPcSoftCtrlMode.SelectedIndex != 2 && Modbus.Get_33_40022 != 1)
                if (ShutDownFormV.IsCancleShutDown == true) IsNeedShutDown = false;
            // Shutdown is blocked until at least 5 has passed between the dialog's total time and
            // its remaining delay. For example, a total of 10 with 7 remaining gives 3, which
            // blocks it, and 4 remaining gives 6, which allows it.
            if (ShutDownFormV.UPSShutDownTime_TotalForTime - ShutDownFormV.UPSShutDown_TimeForTimeDelay < 5) IsNeedShutDown = false;
            if (IsNeedShutDown)
            {
                Log = "PC ShutDown When " + comboBoxPcSoftCtrlMode.SelectedIndex.ToString() + " Vol:" + Modbus.Get_27_40016_VolI.ToString() + "mV After" + UPSShutDown_TimeForTimeDelay.ToString() + "S";
                addMessage(Log);
                ShutDownPC();
                // The 65535 marker is put back after ShutDownPC, so a later trigger reads a new
                // delay.
                UPSShutDown_TimeForTimeDelay = 65535;
            }
        }
        private void ButtonConnect_ItemClick(object sender, EventArgs e)
        {
            try
            {
                // IsClosed selects the action: 1 connects, and any other value disconnects and
                // sets the live readouts to "  NA".
                if (IsClosed == 1)
                {
                    EnableConnect();
                }
                else
                {
                    DisableConnect();
                    VIV.Text = "  NA";
                    Text_TempInBox.Text = "  NA";
                    VOV.Text = "  NA";
                    COV.Text = "  NA";
                    PowerV.Text = "  NA";
                    CA.Text = "  NA";
                    ControlMode.Text = "  NA";
                    TimeRemain.Text = "  NA";
                    CA3.Text = "  NA";
                    LabelControlState.Text = "  NA";
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Checking the box lets the user edit the value to send. Unchecking makes the box
        /// read-only again and puts back the last read value, which DisplayUpdataConfig will then
        /// resend.
        /// </summary>
        private void checkEdit40010_CheckedChanged(object sender, EventArgs e)
        {
            if (checkEdit40010.Checked)
            {
                textBaseSet40010.ReadOnly = false;
                textBaseSet40010.Enabled = true;
            }
            else
            {
                textBaseSet40010.ReadOnly = true;
                textBaseSet40010.Text = Modbus.Get_21_40010.ToString();
            }
        }

        /// <summary>
        /// Same pattern as checkEdit40010_CheckedChanged, for register 40011.
        /// </summary>
        private void checkEdit40011_CheckedChanged(object sender, EventArgs e)
        {
            if (checkEdit40011.Checked)
            {
                textBaseSet40011.ReadOnly = false;
                textBaseSet40011.Enabled = true;
            }
            else
            {
                textBaseSet40011.ReadOnly = true;
                textBaseSet40011.Text = Modbus.Get_22_40011.ToString();
            }
        }
    }
}
