/*
 * Builds the main window: it loads settings, lists serial ports, creates the shutdown and warning
 * forms, starts three timers and, if allowed, opens the serial link for Modbus. EnableConnect and
 * DisableConnect keep IsClosed in step with the port. addMessage and WriteRunLog feed the
 * on-screen list and the GlobalVar log files. ADS_Loop hands the ADS settings to BeckhoffADS and
 * starts its worker thread once. Program.Main attaches the GlobalVar exception handlers and runs
 * this form.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;
using System.Management;
using GarveLix;
using System.Net.Sockets;
using System.ServiceProcess;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.Window;

namespace WindowsApplication1
{
    public partial class MainForm : Form
    {

        /// <summary>
        /// 1 means closed. It is set to 0 only after the port opens and Modbus.MBInit returns, and
        /// back to 1 by DisableConnect.
        /// </summary>
        static UInt16 IsClosed = 0x1;
        public static int COMNUMChange = 0; //用来看是否在里面进行了自动关机的动作
        public static UInt16 UPSShutDown_TimeForTimeDelay = 0xFFFF;
        public static int UPSShutDown_TimeType = 0x01;//表示从下位机来获取 时间



        public static bool initCheck_AutoConnect = true; //是否自动打开串口

        static ulong SysInt = 0x00;

        string Log = "";
        uint SystemTick1s = 0;
        bool InitHideFirst = true;
        /// <summary>
        /// 100 = idle, 1 = loss seen but not yet logged, 0 = logged
        /// </summary>
        int IsPowerLostFirst = 100;
        bool IsNeedShowShutDownForm = false;
        bool IsNeedShutDown = false;
        int UPSAbnormalStartLog = 0;
        int UPSVer = 1;
        /// <summary>
        /// 自动波特率时每次重连加 1，选择下一个波特率
        /// </summary>
        int ComParIndex = 0;
        ToolTip[] ToolTips = new ToolTip[100];
        string portName = "";
        string portName1 = "";
        string serviceName = "UPSService";
        string serviceFilePath = System.IO.Path.Combine(Application.StartupPath, "UPSService.exe");
        ShutDownForm ShutDownFormV;
        WarningForm WarningFormV;

        public MainForm()
        {
            InitializeComponent();
            ParLoad();
            AddToolTip();
            PCShutDownViewFlush();
            COMList.Items.AddRange(SerialPort.GetPortNames());
            // If no serial ports are found, the list stays empty and no item is selected.
            if (COMList.Items.Count > 0) COMList.SelectedIndex = 0;
            ShutDownFormV = new ShutDownForm();
            WarningFormV = new WarningForm();
            InstallServiceOnStart();
            kernelTimer.Start();
            timer1.Start();
            timer2.Start();
            // Both the static switch and the checkbox must be true, and the checkbox is read after
            // ParLoad has run.
            if (initCheck_AutoConnect && checkEditAutoConnect.Checked) EnableConnect();
        }

        /// <summary>
        /// 打开串口并开始 Modbus 通信
        /// </summary>
        private void EnableConnect()
        {
            try
            {
                // With auto baud "YES", each reconnect takes the next baud rate of the list.
                if (comboBoxAutoBuad.Text == "YES" && ComParIndex > 0) comboBoxBuad.SelectedIndex = ComParIndex % comboBoxBuad.Items.Count;
                // For the baud step above: with 5 baud rates and ComParIndex 7, index 7 % 5 = 2 is
                // chosen. While portName1 is still empty, setting PortName throws and the catch
                // below logs it.
                serialPortX.PortName = portName1;
                serialPortX.BaudRate = Convert.ToInt32(comboBoxBuad.Text);
                // The combo index is cast straight to Parity, so its items must follow the enum
                // order None, Odd, Even, Mark, Space.
                serialPortX.Parity = (Parity)comboBoxComCheckBit.SelectedIndex;
                serialPortX.Open();
                Modbus.MBInit(serialPortX);
                IsClosed = 0;
            }
            catch (Exception ex)
            {
                // On any failure IsClosed keeps its previous value, and the port name plus the
                // error text go to the message list and the log.
                addMessage(portName1 + " " + ex.Message);
            }
        }

        /// <summary>
        /// 关闭串口
        /// </summary>
        private void DisableConnect()
        {
            try
            {
                serialPortX.Close();
            }
            catch
            {
            }
            // These lines run even if Close threw, so afterwards the flag and the button image
            // always show the closed state.
            IsClosed = 1;
            uiImageButtonConnect.BackgroundImage = global::GarveLix.Properties.Resources.C2;
        }

        private void addMessage(string str)
        {
            str = DateTime.Now.ToString() + "  " + str;
            listBoxMessage.Items.Add(str);
            // Scrolls the list so the newest line is visible. Because it touches controls, it has
            // to run on the UI thread.
            listBoxMessage.TopIndex = listBoxMessage.Items.Count - 1;
            GlobalVar.writeMessage(str);
        }

        private void WriteRunLog()
        {
            if (!checkEditIsNeedRunMessage.Checked) return;
            // The Temp field subtracts 1000 from the raw register value, so 1253 is logged as 253.
            GlobalVar.writeRunMessage(DateTime.Now.ToString() + "  VolIn:" + Modbus.Get_27_40016_VolI + "mV VolOut:" + Modbus.Get_29_40018_VolO +
                "mV Current:" + Modbus.Get_30_40019_Current + "mA SOC:" + Modbus.Get_37_40026_Soc + "% Charge:" + Modbus.Get_38_40027 +
                " State:" + Modbus.Get_36_40025 + " Temp:" + (Modbus.Get_46_40035 - 1000) + " T:" + Modbus.SendFrameCount + " R:" + Modbus.RevFrameCount);
        }

        /// <summary>
        /// 把界面上的 ADS 设置交给 BeckhoffADS，并启动一次它的线程
        /// </summary>
        private void ADS_Loop()
        {
            BeckhoffADS.ADS_Enable = checkBoxADS_Enable.Checked;
            BeckhoffADS.JsonInfo_Enable = checkBoxJsonInfo_Enable.Checked;
            BeckhoffADS.AmsNetID = textBoxADSAMSNetID.Text;
            BeckhoffADS.IPPort = textBoxADS_Port.Text;
            BeckhoffADS.IPAddr = textBoxADS_IPAddr.Text;
            BeckhoffADS.VarPre = textBoxADS_VarPre.Text;
            // Settings are copied on every call, but the thread is created only once. The worker
            // reads these statics on each pass, so later changes still apply. As a background
            // thread it does not keep the process alive after the form closes.
            if (BeckhoffADS.ThreadP == null)
            {
                BeckhoffADS.ThreadStartP = new System.Threading.ParameterizedThreadStart(BeckhoffADS.ThreadLoop);
                BeckhoffADS.ThreadP = new System.Threading.Thread(BeckhoffADS.ThreadStartP) { IsBackground = true };
                BeckhoffADS.ThreadP.Start();
            }
        }
    }

    internal class Person
    {
        private string firstName;

        private string secondName;

        private string comments;

        public Person(string firstName, string secondName)
        {
            this.firstName = firstName;
            this.secondName = secondName;
            this.comments = string.Empty;
        }

        /// <summary>
        /// Chains to the two-argument constructor, which sets comments to empty before this one
        /// overwrites it.
        /// </summary>
        public Person(string firstName, string secondName, string comments)
            : this(firstName, secondName)
        {
            this.comments = comments;
        }

        public string FirstName
        {
            get { return firstName; }
            set { firstName = value; }
        }

        public string SecondName
        {
            get { return secondName;}
            set { secondName = value; }
        }

        public string Comments
        {
            get { return comments; }
            set { comments = value; }
        }

    }

    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            // 设置应用程序的样式和渲染方式
            Application.EnableVisualStyles();
            // Must run before any window is created, or WinForms throws InvalidOperationException.
            Application.SetCompatibleTextRenderingDefault(false);


            // ThreadException covers exceptions raised on the UI message loop, and
            // UnhandledException covers the rest, such as those on other threads. Both log through
            // GlobalVar.
            Application.ThreadException += GlobalVar.Application_ThreadException;
            AppDomain.CurrentDomain.UnhandledException += GlobalVar.CurrentDomain_UnhandledException;

            // 运行主窗体
            // Blocks on the message loop until MainForm closes, so Main returns only after the
            // form is gone.
            Application.Run(new MainForm());

        }
    }
}
