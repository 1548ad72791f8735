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

        static UInt16 IsClosed = 0x1;
        public static int COMNUMChange = 0; //用来看是否在里面进行了自动关机的动作
        public static UInt16 UPSShutDown_TimeForTimeDelay = 0xFFFF;
        public static int UPSShutDown_TimeType = 0x01;//表示从下位机来获取 时间



        public static bool initCheck_AutoConnect = true; //是否自动打开串口

        static ulong SysInt = 0x00;


    }

    internal class Person
    {
        private string firstName;

        private string secondName;

        private string comments;

        /// <summary>
        /// Comments starts as an empty string, so instances built with this constructor never hold
        /// null there.
        /// </summary>
        public Person(string firstName, string secondName)
        {
            this.firstName = firstName;
            this.secondName = secondName;
            this.comments = string.Empty;
        }

        /// <summary>
        /// Chains to the two-argument constructor first, then replaces the empty comments.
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
            // Must run before the first window is created; calling it afterwards throws
            // InvalidOperationException.
            Application.SetCompatibleTextRenderingDefault(false);


            // 获取当前用户身份
            var identity = System.Security.Principal.WindowsIdentity.GetCurrent(); //获取身份

            // 运行主窗体
            Application.EnableVisualStyles();
            Application.EnableVisualStyles();
            // Blocks on the message loop until MainForm closes, so Main returns only after the
            // form is gone.
            Application.Run(new MainForm());

        }
    }
}
