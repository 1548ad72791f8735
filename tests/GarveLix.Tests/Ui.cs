using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GarveLix;
using WindowsApplication1;
using Xunit;
using Timer = System.Windows.Forms.Timer;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarveLix.Tests
{
    /// <summary>
    /// Drives the real MainForm: its private controls and handlers by name, the message boxes it
    /// shows, and the UPS stand-in it talks to.
    /// </summary>
    static class Ui
    {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        public static readonly string Root = FindRoot();

        static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs", "ups_standin.py"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }

        public static T Get<T>(object target, string name) => (T)target.GetType().GetField(name, All).GetValue(target);

        public static void Call(object target, string name, params object[] args) => target.GetType().GetMethod(name, All).Invoke(target, args);

        /// <summary>The lines of the window's message view.</summary>
        public static string[] Messages(MainForm form) => Get<ListBox>(form, "listBoxMessage").Items.Cast<string>().ToArray();

        /// <summary>Runs a timer's Tick handler once, as one second of the program.</summary>
        public static void Tick(MainForm form, string timer, int times = 1)
        {
            for (int i = 0; i < times; i++) Call(form, timer + "_Tick", null, EventArgs.Empty);
        }

        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "upstest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Settings whose files all lie in dir; auto-connect and auto-hide off.</summary>
        public static SYSCFG Settings(string dir)
        {
            return new SYSCFG
            {
                SysCfgJsonPath = Path.Combine(dir, "UPSCfg.json"),
                ErrLogPathFolder = Path.Combine(dir, "ErrLog"),
                ErrLogPath = Path.Combine(dir, "ErrLog", "ErrLog.txt"),
                MessageLogPathFolder = Path.Combine(dir, "MessageLog"),
                MessageLogPath = Path.Combine(dir, "MessageLog", "MessageLog.txt"),
                RunMessageLogPathFolder = Path.Combine(dir, "RunLog"),
                RunMessageLogPath = Path.Combine(dir, "RunLog", "RunLog.txt"),
                textBoxJsoninfo_Path = Path.Combine(dir, "UPSRunInfo.json"),
                checkEditAutoConnect = "False",
                checkEditAutoHide = "False",
                textBoxADS_AMSNetID = "127.0.0.1.1.1",
            };
        }

        /// <summary>Writes the settings file, then creates and shows MainForm as Program does, its timers held.</summary>
        public static MainForm NewForm(SYSCFG settings)
        {
            JsonConfigManager.SaveToFile(settings, settings.SysCfgJsonPath);
            GlobalVar.SysCfg = new SYSCFG { SysCfgJsonPath = settings.SysCfgJsonPath };
            typeof(MainForm).GetField("IsClosed", All).SetValue(null, (ushort)1);
            MainForm.UPSShutDown_TimeForTimeDelay = 0xFFFF;
            Modbus.ComPort = null;
            Modbus.SendFrameCount = Modbus.RevFrameCount = 0;
            Modbus.UnRevCountLast = Modbus.NeedChangeToConnect = 0;
            Modbus.MBClearCmd();
            MainForm form = new MainForm();
            foreach (string timer in new[] { "kernelTimer", "timer1", "timer2" }) Get<Timer>(form, timer).Stop();
            form.Show();
            return form;
        }

        /// <summary>Runs action, answering each message box it shows with the given result; returns their texts.</summary>
        public static List<string> Answer(Action action, DialogResult result = DialogResult.OK)
        {
            List<string> texts = new List<string>();
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    texts.Add(Get<string>(box, "msgbox_text"));
                    box.DialogResult = result;
                }
            };
            timer.Start();
            try { action(); }
            finally { timer.Dispose(); }
            return texts;
        }

        /// <summary>Waits for the reply of the frame just sent, then runs the next kernel tick.</summary>
        public static void Poll(MainForm form, int times = 1)
        {
            for (int i = 0; i < times; i++)
            {
                Thread.Sleep(250);
                Tick(form, "kernelTimer");
            }
        }
    }

    /// <summary>The UPS stand-in on a pseudo-terminal, with its own readings file.</summary>
    sealed class Ups : IDisposable
    {
        public readonly string Port, Readings;
        readonly Process process;
        readonly List<string> output = new List<string>();

        public Ups(string dir, int node = 1)
        {
            Readings = Path.Combine(dir, "ups-readings.txt");
            File.Copy(Path.Combine(Ui.Root, "stubs", "ups-readings.txt"), Readings, true);
            process = Process.Start(new ProcessStartInfo("python3", "-u \"" + Path.Combine(Ui.Root, "stubs", "ups_standin.py") + "\" \"" + Readings + "\" " + node)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            Port = process.StandardOutput.ReadLine();
            new Thread(() =>
            {
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null) lock (output) output.Add(line);
            }) { IsBackground = true }.Start();
        }

        /// <summary>The lines the stand-in printed for the writes it took.</summary>
        public string[] Output { get { Thread.Sleep(100); lock (output) return output.ToArray(); } }

        public void Set(int register, int value)
        {
            File.AppendAllText(Readings, register + "=" + value + "\n");
        }

        public void Dispose()
        {
            if (!process.HasExited) process.Kill();
        }
    }
}
