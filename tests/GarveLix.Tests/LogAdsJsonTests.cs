/*
 * Checks the window's side outputs: the run-message and message logs, the error log fed by an
 * exception on the window thread, the ADS writes that the TcAdsClient in this document prints to
 * the console, and the JSON info file. Each test sets flags on a SYSCFG, sets readings straight on
 * Modbus with no serial link, and runs timer steps or handlers. It then reads the files or the
 * captured console text and checks what the steps produced.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using WindowsApplication1;
using Xunit;

namespace GarveLix.Tests
{
    public class LogAdsJsonTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so each test gets its own dir
        /// value.
        /// </summary>
        string dir = Ui.TempDir();

        [Fact]
        public void MessagesAndReadingsAreLogged()
        {
            SYSCFG settings = Ui.Settings(dir);
            // SYSCFG holds its flags as strings, so the option is switched on with "True".
            settings.checkEditIsNeedRunMessage = "True";
            MainForm form = Ui.NewForm(settings);
            // The reading is set on Modbus directly, and the log line is expected to show it as
            // VolIn:23456mV.
            Modbus.Get_27_40016_VolI = 23456;
            Ui.Tick(form, "kernelTimer", 2);
            form.Close();
            // Single rather than Contains: two kernelTimer steps must log exactly one run-message
            // line with this reading.
            Assert.Single(File.ReadAllLines(settings.RunMessageLogPath), line => line.Contains("VolIn:23456mV"));
            // Closing is expected to hide the window, and the last line of the message log must
            // record that with the text "  Minimized".
            Assert.EndsWith("  Minimized", File.ReadAllLines(settings.MessageLogPath).Last());
            form.Dispose();
        }

        [Fact]
        public void AnExceptionOnTheWindowThreadLandsInTheErrorLog()
        {
            SYSCFG settings = Ui.Settings(dir);
            // The settings go to disk, and GlobalVar.SysCfg carries only the path of the file just
            // saved.
            JsonConfigManager.SaveToFile(settings, settings.SysCfgJsonPath);
            GlobalVar.SysCfg = new SYSCFG { SysCfgJsonPath = settings.SysCfgJsonPath };
            // Main is not public, so it is looked up with the NonPublic and Static binding flags.
            MethodInfo main = typeof(MainForm).Assembly.GetType("WindowsApplication1.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
            Exception fault = null;
            // Main runs on its own STA thread, as a WinForms message loop requires; any exception
            // that escapes it is kept in fault.
            Thread ui = new Thread(() => { try { main.Invoke(null, null); } catch (Exception e) { fault = e; } });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            MainForm form = null;
            // Checks every 100 ms until a MainForm is in Application.OpenForms, or stops if the
            // thread ends first; form then stays null and the BeginInvoke below throws.
            while (form == null && ui.IsAlive)
            {
                Thread.Sleep(100);
                form = Application.OpenForms.OfType<MainForm>().FirstOrDefault();
            }
            // What WinForms does with an exception a handler on the window thread lets through.
            form.BeginInvoke(new Action(() => Application.OnThreadException(new InvalidOperationException("window thread fault"))));
            // Waits up to 50 × 100 ms = 5 s for the error log to appear, because the handler runs
            // later on the window thread.
            for (int i = 0; i < 50 && !File.Exists(settings.ErrLogPath); i++) Thread.Sleep(100);
            // ExitThread is sent to the window thread so Main's message loop returns and the
            // thread can end within the 5 s Join.
            form.BeginInvoke(new Action(Application.ExitThread));
            Assert.True(ui.Join(5000));
            // A null fault means the exception was handled inside the program and did not escape
            // Main.
            Assert.Null(fault);
            Assert.Contains("window thread fault", File.ReadAllText(settings.ErrLogPath));
        }

        [Fact]
        public void TheAdsPushWritesTheReadingsUnderThePrefix()
        {
            SYSCFG settings = Ui.Settings(dir);
            // The ADS push is on with the prefix LINE1, so each symbol is expected as
            // LINE1.<name>.
            settings.checkBoxADS_Enable = "True";
            settings.textBoxADS_VarPre = "LINE1";
            MainForm form = Ui.NewForm(settings);
            Modbus.Get_27_40016_VolI = 24001;
            Modbus.Get_37_40026_Soc = 88;
            // The ADS client prints each write with Console.WriteLine, so Console.Out is swapped
            // for a synchronized writer that the test can read while writes may come from another
            // thread.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(output));
            try
            {
                Ui.Tick(form, "kernelTimer");
                Ui.Tick(form, "timer1");
                // The writes are not expected at once after the tick, so the test waits 2.2 s
                // before reading the buffer.
                Thread.Sleep(2200);
                Assert.Contains("LINE1.UPSVolIn = 24001", output.ToString());
                Assert.Contains("LINE1.UPSBatterySOC = 88", output.ToString());
                // The whole line is checked once: target 127.0.0.1.1.1, port 851 and a numeric
                // counter. With Multiline, ^ and $ match each line, and \r? allows Windows line
                // endings.
                Assert.Matches(new Regex(@"^ADS 127\.0\.0\.1\.1\.1:851 LINE1\.UPSCounter = \d+\r?$", RegexOptions.Multiline), output.ToString());

                // A new prefix typed into the box is expected on the next push, without a save.
                Ui.Get<TextBox>(form, "textBoxADS_VarPre").Text = "LINE2";
                Ui.Tick(form, "timer1");
                Thread.Sleep(2200);
                Assert.Contains("LINE2.UPSVolIn = 24001", output.ToString());

                // After disabling, one more timer1 step and 1.2 s let any push already under way
                // finish. The buffer is then cleared, and 2.2 s with no output shows that pushing
                // has stopped.
                Ui.Get<CheckBox>(form, "checkBoxADS_Enable").Checked = false;
                Ui.Tick(form, "timer1");
                Thread.Sleep(1200);
                output.GetStringBuilder().Clear();
                Thread.Sleep(2200);
                Assert.Equal("", output.ToString());
            }
            finally
            {
                // The real console is restored even when an assert fails, so later tests do not
                // write into this buffer.
                Console.SetOut(console);
                form.Dispose();
            }
        }

        [Fact]
        public void TheJsonInfoIsRewrittenEveryFiveSeconds()
        {
            SYSCFG settings = Ui.Settings(dir);
            // JSON info on; the asserts below show the file is rewritten every five kernelTimer
            // steps.
            settings.checkBoxJsonInfo_Enable = "True";
            MainForm form = Ui.NewForm(settings);
            Modbus.Get_27_40016_VolI = 23000;
            Modbus.Get_37_40026_Soc = 66;
            // After five steps the file holds VolIn 23000 and SOC 66.
            Ui.Tick(form, "kernelTimer", 5);
            UPSINFO info = JsonConfigManager.LoadFromFile<UPSINFO>(settings.textBoxJsoninfo_Path);
            Assert.Equal(23000u, info.UPSVolIn);
            // The raw text is checked too: the property name is written in camelCase, with a space
            // after the colon.
            Assert.Contains("\"upsBatterySOC\": 66", File.ReadAllText(settings.textBoxJsoninfo_Path));
            // SOC drops to 65, but four more steps (nine in all) leave 66 in the file; the tenth
            // step rewrites it with 65.
            Modbus.Get_37_40026_Soc = 65;
            Ui.Tick(form, "kernelTimer", 4);
            Assert.Contains("\"upsBatterySOC\": 66", File.ReadAllText(settings.textBoxJsoninfo_Path));
            Ui.Tick(form, "kernelTimer");
            Assert.Contains("\"upsBatterySOC\": 65", File.ReadAllText(settings.textBoxJsoninfo_Path));

            // A bare file name, saved from the window, lands in the working folder.
            Environment.CurrentDirectory = dir;
            // After the save and five steps, the bare name Info is found as Info.json under dir,
            // the current directory.
            Ui.Get<TextBox>(form, "textBoxJsoninfo_Path").Text = "Info";
            Ui.Call(form, "ParSaveButton_Click", null, EventArgs.Empty);
            Ui.Tick(form, "kernelTimer", 5);
            Assert.Equal(65u, JsonConfigManager.LoadFromFile<UPSINFO>(Path.Combine(dir, "Info.json")).UPSBatterySOC);
            form.Dispose();
        }
    }
}
