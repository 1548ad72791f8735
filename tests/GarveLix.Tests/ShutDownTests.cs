/*
 * Tests PC shutdown on battery power in three modes: 0 counts down a delay, 1 waits for SOC below
 * the threshold, 2 follows the UPS state. Start writes a shell script that adds a line to a marker
 * file, makes it executable, and opens the form with shutdown on and Modbus readings for running
 * on battery. ScriptRuns counts the marker lines, so each shutdown adds one. Seconds advances time
 * by stepping timer2 and then kernelTimer once per second.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using WindowsApplication1;
using Xunit;

namespace GarveLix.Tests
{
    public class ShutDownTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test has its own marker file.
        /// </summary>
        string dir = Ui.TempDir();

        string Marker => Path.Combine(dir, "marker");

        /// <summary>
        /// Zero until the script first runs, because the marker file does not exist before then.
        /// </summary>
        int ScriptRuns => File.Exists(Marker) ? File.ReadAllLines(Marker).Length : 0;

        /// <summary>PC shutdown on, in the given mode, with a before-shutdown script that counts its runs.</summary>
        MainForm Start(string mode, string delay = "6")
        {
            string script = Path.Combine(dir, "before-shutdown.sh");
            // chmod makes the script executable, which needs a Unix-like system.
            File.WriteAllText(script, "#!/bin/sh\necho ran >> '" + Marker + "'\n");
            Process.Start("chmod", "+x " + script).WaitForExit();
            SYSCFG settings = Ui.Settings(dir);
            settings.checkEditPCShutDown = "True";
            settings.comboBoxPcSoftCtrlMode = mode;
            settings.textEditShutTimeLen = delay;
            settings.textEditShutSoc = "50";
            settings.textBoxAppBatPath = script;
            MainForm form = Ui.NewForm(settings);
            // On battery, as the UPS reports it: input lost, time control, state WaitSendSignal.
            Modbus.Get_5_39994 = 5;
            Modbus.Get_27_40016_VolI = 5000;
            Modbus.Get_33_40022 = 1;
            Modbus.Get_36_40025 = 2;
            Modbus.Get_37_40026_Soc = 90;
            return form;
        }

        static void Seconds(MainForm form, int seconds)
        {
            for (int i = 0; i < seconds; i++)
            {
                // One pass is one second; timer2 is stepped before kernelTimer each time.
                Ui.Tick(form, "timer2");
                Ui.Tick(form, "kernelTimer");
            }
        }

        [Fact]
        public void TimeModeShutsDownWhenTheCountdownEnds()
        {
            MainForm form = Start("0");
            // The SOC box, not used in this mode, may be empty.
            Ui.Get<TextBox>(form, "textEditShutSoc").Text = "";
            // One kernelTimer step opens the dialog with the full 6 s delay.
            Ui.Tick(form, "kernelTimer");
            ShutDownForm dialog = Ui.Get<ShutDownForm>(form, "ShutDownFormV");
            Assert.True(dialog.Visible);
            Assert.Equal(6, dialog.UPSShutDownTime_TotalForTime);
            // After five seconds one second is left and the script has not run; the sixth second
            // runs it once.
            Seconds(form, 5);
            Assert.Equal(1, dialog.UPSShutDown_TimeForTimeDelay);
            Assert.Equal(0, ScriptRuns);
            Seconds(form, 1);
            Assert.Equal(1, ScriptRuns);
            // The start of the countdown is logged once, not on every step.
            Assert.Single(Ui.Messages(form), m => m.Contains("PC To ShutDown When Vol:5000mV After6S"));
            Assert.Contains(Ui.Messages(form), m => m.Contains("PC ShutDown When 0 Vol:5000mV"));
            form.Dispose();
        }

        [Fact]
        public void CancelStopsTheCountdownAndReturningPowerClosesTheDialog()
        {
            MainForm form = Start("0");
            // With the cancel option ticked, Cancel after two seconds holds the count at 5 through
            // ten more seconds, and the script never runs.
            Ui.Get<CheckBox>(form, "checkEditPcShutDownCanel").Checked = true;
            Seconds(form, 2);
            ShutDownForm dialog = Ui.Get<ShutDownForm>(form, "ShutDownFormV");
            Ui.Get<Button>(dialog, "buttonCancel").PerformClick();
            Seconds(form, 10);
            Assert.Equal(5, dialog.UPSShutDown_TimeForTimeDelay);
            Assert.Equal(0, ScriptRuns);
            Assert.True(dialog.Visible);
            // Input back at 24000 mV closes the dialog within a second and clears its cancel flag.
            Modbus.Get_27_40016_VolI = 24000;
            Seconds(form, 1);
            Assert.False(dialog.Visible);
            Assert.False(dialog.IsCancleShutDown);
            form.Dispose();
        }

        [Fact]
        public void SocModeShutsDownBelowTheThresholdAfterFiveSeconds()
        {
            // If SOC drops below 50 after six seconds, one second below is enough; if it is low
            // from the start, the script runs in the sixth second, not the fifth.
            MainForm form = Start("1");
            Seconds(form, 6);
            Assert.Equal(0, ScriptRuns);
            Modbus.Get_37_40026_Soc = 40;
            Seconds(form, 1);
            Assert.Equal(1, ScriptRuns);
            form.Dispose();

            // A new form, but the same marker file, so the count goes on from 1.
            form = Start("1");
            Modbus.Get_37_40026_Soc = 40;
            Seconds(form, 5);
            Assert.Equal(1, ScriptRuns);
            Seconds(form, 1);
            Assert.Equal(2, ScriptRuns);
            form.Dispose();
        }

        [Fact]
        public void UpsSignalModeFollowsTheUpsState()
        {
            // An empty delay falls back to 10 s.
            MainForm form = Start("2", "");
            // UPS state 4: the dialog shows the 10 s fallback, and the script runs in the eleventh
            // second.
            Modbus.Get_36_40025 = 4;
            Seconds(form, 10);
            ShutDownForm dialog = Ui.Get<ShutDownForm>(form, "ShutDownFormV");
            Assert.True(dialog.Visible);
            Assert.Equal(10, dialog.UPSShutDownTime_TotalForTime);
            Assert.Equal(0, ScriptRuns);
            Seconds(form, 1);
            Assert.Equal(1, ScriptRuns);

            // State 1 closes the dialog within a second.
            Modbus.Get_36_40025 = 1;
            Seconds(form, 1);
            Assert.False(dialog.Visible);

            // ForEver: the UPS keeps its output, so no shutdown is asked for.
            Modbus.Get_33_40022 = 0;
            Modbus.Get_36_40025 = 4;
            Seconds(form, 12);
            Assert.Equal(1, ScriptRuns);
            // The dialog gives the reason, and the run count stays at 1 through twelve seconds.
            Assert.Equal("UPS Mode Swtich Is In <ForEver>", dialog.labelWarning.Text);

            // A delay that is no number falls back to 10 s too.
            Ui.Get<TextBox>(form, "textEditShutTimeLen").Text = "ten";
            // Back under time control, one second reopens the count with the 10 s fallback for
            // "ten".
            Modbus.Get_33_40022 = 1;
            Seconds(form, 1);
            Assert.Equal(10, dialog.UPSShutDownTime_TotalForTime);
            form.Dispose();
        }

        [Fact]
        public void TheScriptIsSavedAndTestRun()
        {
            MainForm form = Start("0");
            string script = Ui.Get<TextBox>(form, "textBoxAppBatPath").Text;
            // The trailing space shows that the value saved comes from the box, not from the
            // settings given to Start.
            Ui.Get<TextBox>(form, "textBoxAppBatPath").Text = script + " ";
            Ui.Call(form, "buttonAppBatSave_Click", null, EventArgs.Empty);
            Assert.Equal(script + " ", JsonConfigManager.LoadFromFile<SYSCFG>(Path.Combine(dir, "UPSCfg.json")).textBoxAppBatPath);
            Ui.Get<TextBox>(form, "textBoxAppBatPath").Text = script;
            // The space is removed first, so the test run executes the script once.
            Ui.Call(form, "buttonAppBatTestRun_Click", null, EventArgs.Empty);
            Assert.Equal(1, ScriptRuns);
            form.Dispose();
        }
    }
}
