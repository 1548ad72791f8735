/*
 * Tests the Modbus link to the UPS, mostly through a Ups object that answers on ups.Port, keeps
 * register values (Set) and logs the commands it receives (Output). Connect is the shared setup:
 * it builds the form, puts the Ups port into COMList and runs the connect handler. The tests cover
 * readings on labels and lights, retries with a wrong node id and auto baud, checked parameter
 * writes, and restart and factory-reset commands. The last test writes raw frames to a
 * pseudo-terminal to test the checks MBRefresh makes on CRC, node and length.
 */
using System;
using System.Drawing;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Sunny.UI;
using WindowsApplication1;
using Xunit;

namespace GarveLix.Tests
{
    public class ModbusTests
    {
        /// <summary>
        /// Opens the form with the given settings, selects the Ups object's port in COMList and
        /// runs the same handler as the connect button.
        /// </summary>
        static MainForm Connect(Ups ups, SYSCFG settings)
        {
            MainForm form = Ui.NewForm(settings);
            Ui.Get<ComboBox>(form, "COMList").Text = ups.Port;
            Ui.Call(form, "ButtonConnect_ItemClick", null, EventArgs.Empty);
            return form;
        }

        /// <summary>
        /// Top-left pixel of the connect button's image; comparing it with resources C1 and C2
        /// shows which image is set.
        /// </summary>
        static Color Pixel(MainForm form) => ((Bitmap)Ui.Get<Button>(form, "uiImageButtonConnect").BackgroundImage).GetPixel(0, 0);

        [Fact]
        public void ConnectPollsAndShowsTheReadingsUntilDisconnect()
        {
            string dir = Ui.TempDir();
            using (Ups ups = new Ups(dir))
            {
                MainForm form = Connect(ups, Ui.Settings(dir));
                // Six polls are expected to bring the link to Connected and fill every reading
                // checked below.
                Ui.Poll(form, 6);
                Assert.Contains(Ui.Messages(form), m => m.EndsWith("Connected"));
                Assert.Equal(Properties.Resources.C1.GetPixel(0, 0), Pixel(form));
                // The values the Ups object starts with, as the window formats them; 36000 mW
                // matches 24 V × 1.5 A.
                Assert.Equal("24000mV", Ui.Get<Label>(form, "VIV").Text);
                Assert.Equal("1500mA", Ui.Get<Label>(form, "COV").Text);
                Assert.Equal("36000mW", Ui.Get<Label>(form, "PowerV").Text);
                Assert.Equal("SOC:90%", Ui.Get<Label>(form, "labelBatterySoc").Text);
                Assert.Equal(90, Ui.Get<UIBattery>(form, "uiBattery2").Power);
                Assert.Equal("25℃", Ui.Get<Label>(form, "Text_TempInBox").Text);
                Assert.Equal("Charging", Ui.Get<Label>(form, "labelChargeState").Text);
                Assert.Equal("Normal", Ui.Get<Label>(form, "LabelControlState").Text);
                Assert.Equal(UILightState.On, Ui.Get<UILight>(form, "uiLightPWCCharg").State);
                Assert.Equal(UILightState.On, Ui.Get<UILight>(form, "stateIndicatorComponentDI_DevPSts").State);
                Assert.Equal(UILightState.Off, Ui.Get<UILight>(form, "stateIndicatorComponent_DOAlarm").State);
                Assert.Equal("HW: 1.1.3", Ui.Get<ToolStripStatusLabel>(form, "toolStripStatusLabel2").Text);
                Assert.StartsWith("T:", Ui.Get<ToolStripStatusLabel>(form, "toolStripStatusLabel5").Text);
                Ui.Tick(form, "timer1");
                // The tray text puts the SOC on its own line after the name.
                Assert.Equal("SmartUPS\n90%", Ui.Get<NotifyIcon>(form, "notifyIcon1").Text);
                // A PC shutdown mode picked while connected stays for the save.
                Ui.Get<ComboBox>(form, "comboBoxPcSoftCtrlMode").SelectedIndex = 0;
                Ui.Poll(form);
                Assert.Equal(0, Ui.Get<ComboBox>(form, "comboBoxPcSoftCtrlMode").SelectedIndex);

                // Input drops to 11000 mV and SOC to 20%; after two polls the label shows the new
                // voltage and the gauge uses ColorDanger.
                ups.Set(40016, 11000);
                ups.Set(40026, 20);
                Ui.Poll(form, 2);
                Assert.Equal("11000mV", Ui.Get<Label>(form, "VIV").Text);
                Assert.Equal(Ui.Get<UIBattery>(form, "uiBattery2").ColorDanger, Ui.Get<UIBattery>(form, "uiBattery2").ForeColor);

                // A second press disconnects: the voltage label returns to "  NA", the image to
                // C2, and MBRefresh reports UnConnect.
                Ui.Call(form, "ButtonConnect_ItemClick", null, EventArgs.Empty);
                Assert.Equal("  NA", Ui.Get<Label>(form, "VIV").Text);
                Assert.Equal(Properties.Resources.C2.GetPixel(0, 0), Pixel(form));
                Assert.Equal((short)Modbus.MBStatus.UnConnect, Modbus.MBRefresh());
                form.Dispose();
            }
        }

        [Fact]
        public void AWrongNodeGetsNoRepliesAndTheLinkIsRetriedUntilItAnswers()
        {
            string dir = Ui.TempDir();
            SYSCFG settings = Ui.Settings(dir);
            // Node 2 gets no replies from the Ups object; changing the id to 1 later brings the
            // link up.
            settings.textBoxRS485DevID = "2";
            // Lets the warning window open on a lost link; WarningFormV is checked below.
            settings.checkBoxWarningFormTop = "True";
            using (Ups ups = new Ups(dir))
            {
                MainForm form = Connect(ups, settings);
                Ui.Get<CheckBox>(form, "checkEditAutoConnect").Checked = true;
                Ui.Get<ComboBox>(form, "comboBoxAutoBuad").Text = "YES";
                // Twelve rounds of one poll and one timer1 step; with auto reconnect and auto baud
                // on, this must log exactly two "Connection interrupt" messages.
                for (int i = 0; i < 12; i++)
                {
                    Ui.Poll(form);
                    Ui.Tick(form, "timer1");
                }
                Assert.Equal(0u, Modbus.RevFrameCount);
                Assert.StartsWith("Check Port", Ui.Get<Label>(form, "labelWarning").Text);
                Assert.Equal(2, Ui.Messages(form).Count(m => m.EndsWith("Connection interrupt")));
                // Two reconnects with auto baud: the third baud rate of the list.
                Assert.Equal("38400", Ui.Get<ComboBox>(form, "comboBoxBuad").Text);
                Assert.EndsWith("Disconnect!!!", Ui.Get<NotifyIcon>(form, "notifyIcon1").Text);
                Assert.True(Ui.Get<WarningForm>(form, "WarningFormV").Visible);

                // With the right node, two polls and a timer1 step bring back Connected and hide
                // the warning window.
                Ui.Get<TextBox>(form, "textBoxRS485DevID").Text = "1";
                Ui.Poll(form, 2);
                Ui.Tick(form, "timer1");
                Assert.EndsWith("Connected", Ui.Messages(form).Last());
                Assert.False(Ui.Get<WarningForm>(form, "WarningFormV").Visible);
                // While the id is retyped, the last one stays in use.
                Ui.Get<TextBox>(form, "textBoxRS485DevID").Text = "";
                // An empty id is not applied: gNode stays 1 and the frame count keeps rising.
                uint received = Modbus.RevFrameCount;
                Ui.Poll(form, 2);
                Assert.Equal(1, Modbus.gNode);
                Assert.True(Modbus.RevFrameCount > received);
                form.Dispose();
            }
        }

        [Fact]
        public void SetParametersWritesOnlyLegalValuesAndReadsThemBack()
        {
            string dir = Ui.TempDir();
            using (Ups ups = new Ups(dir))
            {
                MainForm form = Connect(ups, Ui.Settings(dir));
                Ui.Poll(form, 2);
                // Percent 0-100, a register 0-65535, a type 0-2.
                foreach (string[] illegal in new[] { new[] { "40015", "textBase40015", "200" }, new[] { "40015", "textBase40015", "1000" },
                    new[] { "40011", "textBaseSet40011", "65536" }, new[] { "40005", "textBase40005", "25" } })
                {
                    // Each case ticks the register's checkEdit box, which must make its text box
                    // writable, then enters an out-of-range value.
                    Ui.Get<CheckBox>(form, "checkEdit" + illegal[0]).Checked = true;
                    TextBox box = Ui.Get<TextBox>(form, illegal[1]);
                    Assert.False(box.ReadOnly);
                    string read = box.Text;
                    box.Text = illegal[2];
                    // shown must hold the legal-number message and no confirmation; the box then
                    // gets its read value back so each case is tested alone.
                    var shown = Ui.Answer(() => Ui.Call(form, "buttonDownLoad_ItemClick", null, EventArgs.Empty));
                    Assert.Contains("Please enter a legal number", shown);
                    Assert.DoesNotContain("Are you sure to Set parameters", shown);
                    box.Text = read;
                }
                // After all rejected cases, no write line may reach the Ups output.
                Ui.Poll(form, 2);
                Assert.DoesNotContain(ups.Output, line => line.StartsWith("write"));

                // 50 is within 0-100. The other boxes ticked in the loop hold their read values
                // again, so the only text shown is the confirmation.
                TextBox value = Ui.Get<TextBox>(form, "textBase40015");
                value.Text = "50";
                var texts = Ui.Answer(() => Ui.Call(form, "buttonDownLoad_ItemClick", null, EventArgs.Empty));
                Assert.Equal(new[] { "Are you sure to Set parameters" }, texts);
                Ui.Poll(form, 3);
                // The write line must contain 40014=0 and 40015=50; after the polls the read-back
                // box shows 50.
                Assert.Contains(ups.Output, line => line.StartsWith("write") && line.Contains("40014=0 40015=50"));
                Assert.Equal("50", Ui.Get<TextBox>(form, "textEditGet40015").Text);
                form.Dispose();
            }
        }

        [Fact]
        public void RestartAndFactoryResetReachTheUps()
        {
            string dir = Ui.TempDir();
            using (Ups ups = new Ups(dir))
            {
                MainForm form = Connect(ups, Ui.Settings(dir));
                Ui.Poll(form, 2);
                // Two polls follow each command before the Ups output is checked.
                Ui.Answer(() => Ui.Call(form, "buttonRestartUPS_Click", null, EventArgs.Empty));
                Ui.Poll(form, 2);
                Assert.Contains("restart", ups.Output);
                Assert.DoesNotContain("factory reset", ups.Output);
                Ui.Answer(() => Ui.Call(form, "buttonFactoryreset_Click", null, EventArgs.Empty));
                Ui.Poll(form, 2);
                Assert.Contains("factory reset", ups.Output);
                // Single: the factory reset must not send the restart a second time.
                Assert.Single(ups.Output, "restart");
                form.Dispose();
            }
        }

        /// <summary>
        /// libc calls that open a pseudo-terminal pair, so the test can feed raw bytes to the port
        /// Modbus reads; this needs a Unix-like system.
        /// </summary>
        [DllImport("libc")] static extern int posix_openpt(int flags);
        [DllImport("libc")] static extern int grantpt(int fd);
        [DllImport("libc")] static extern int unlockpt(int fd);
        [DllImport("libc")] static extern IntPtr ptsname(int fd);
        [DllImport("libc")] static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")] static extern int close(int fd);

        [Fact]
        public void RepliesWithABadCrcAWrongNodeOrTooFewBytesAreIgnored()
        {
            // grantpt and unlockpt make the slave side ready to open, and ptsname gives the
            // slave's path, which SerialPort opens.
            int master = posix_openpt(2 | 0x100);
            grantpt(master);
            unlockpt(master);
            using (SerialPort port = new SerialPort(Marshal.PtrToStringAnsi(ptsname(master)), 115200))
            {
                port.Open();
                // Modbus uses the slave side with node 1, a cleared connect flag and voltage 0, so
                // any decoded frame shows up as a change.
                Modbus.MBInit(port);
                Modbus.gNode = 1;
                Modbus.NeedChangeToConnect = 0;
                Modbus.Get_27_40016_VolI = 0;
                // A 99-byte read reply: node 1, function 3, byte count 94 (47 registers), data,
                // then the CRC at 97 and 98. Register index 26 sits at offset 3 + 2 × 26 = 55,
                // high byte first, and holds 12345.
                byte[] reply = new byte[99];
                reply[0] = 1;
                reply[1] = 3;
                reply[2] = 94;
                reply[3 + 2 * 26] = 12345 >> 8;
                reply[4 + 2 * 26] = 12345 & 0xFF;
                // CRC over the first 97 bytes, stored low byte first as Modbus RTU frames carry
                // it.
                ushort crc = Modbus.CRC16(reply, 97);
                reply[97] = (byte)crc;
                reply[98] = (byte)(crc >> 8);
                // Calls MBRefresh, writes the frame to the master side, waits 100 ms, and returns
                // the status from a second MBRefresh.
                Func<byte[], short> answer = frame =>
                {
                    Modbus.MBRefresh();
                    write(master, frame, (IntPtr)frame.Length);
                    Thread.Sleep(100);
                    return Modbus.MBRefresh();
                };

                // Three bad frames: the CRC's high byte flipped; node 2 with a new valid CRC, so
                // only the node is wrong; and only the first 60 bytes.
                byte[] badCrc = (byte[])reply.Clone();
                badCrc[98] ^= 0xFF;
                byte[] wrongNode = (byte[])reply.Clone();
                wrongNode[0] = 2;
                crc = Modbus.CRC16(wrongNode, 97);
                wrongNode[97] = (byte)crc;
                wrongNode[98] = (byte)(crc >> 8);
                foreach (byte[] frame in new[] { badCrc, wrongNode, reply.Take(60).ToArray() })
                {
                    // Each bad frame leaves the status at StartConnect and the voltage at 0.
                    Assert.Equal((short)Modbus.MBStatus.StartConnect, answer(frame));
                    Assert.Equal(0, Modbus.Get_27_40016_VolI);
                }
                // The good frame gives Connect, decodes 12345 and sets NeedChangeToConnect; a
                // second good frame gives ConnectIsOk.
                Assert.Equal((short)Modbus.MBStatus.Connect, answer(reply));
                Assert.Equal(12345, Modbus.Get_27_40016_VolI);
                Assert.Equal(1, Modbus.NeedChangeToConnect);
                Assert.Equal((short)Modbus.MBStatus.ConnectIsOk, answer(reply));
            }
            // close frees the master descriptor, which the using block does not touch.
            close(master);
        }
    }
}
