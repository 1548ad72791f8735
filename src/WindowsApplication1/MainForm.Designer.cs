using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;
using Sunny.UI;

namespace WindowsApplication1
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components = new System.ComponentModel.Container();
        private TabControl tabControl1;
        private TabPage tabPageStatus, tabPagePar, tabPageShutDown, tabPageCom;
        private Label VIV, VOV, COV, PowerV, CA, CA3, ControlMode, TimeRemain, LabelControlState, Text_TempInBox,
            labelBatterySoc, labelChargeState, labelPowerControl1, labelPowerControl2, labelPowerControlM, labelPowerControlCharg,
            labelShutSocEx, labelShutTimeLenEx, labelWarning, label40003, label40005, label40006, label40007, label40008,
            label40009, label40010, label40011, label40012, label40013, label40014, label40015;
        private TextBox textBase40005, textBase40006, textBase40007, textBase40008, textBase40012, textBase40013, textBase40014,
            textBase40015, textBaseSet40009, textBaseSet40010, textBaseSet40011, textEditGet40005, textEditGet40006,
            textEditGet40007, textEditGet40008, textEditGet40009, textEditGet40010, textEditGet40011, textEditGet40012,
            textEditGet40013, textEditGet40014, textEditGet40015, textEditComparForRead, textEditShutTimeLen, textEditShutSoc,
            textBoxRS485DevID, textBoxAppBatPath, textBoxAppBatPar, textBoxADS_IPAddr, textBoxADS_Port, textBoxADS_VarPre,
            textBoxADSAMSNetID, textBoxAppLogPath, textBoxJsoninfo_Path;
        private CheckBox checkEdit40003, checkEdit40005, checkEdit40006, checkEdit40007, checkEdit40008, checkEdit40009,
            checkEdit40010, checkEdit40011, checkEdit40012, checkEdit40013, checkEdit40014, checkEdit40015, checkEditAutoConnect,
            checkEditAutoHide, checkEditIsNeedRunMessage, checkEditPCShutDown, checkEditPcShutDownCanel, checkBoxADS_Enable,
            checkBoxJsonInfo_Enable, checkBoxWarningFormTop;
        private ComboBox comboBoxPcSoftCtrlMode, comboBoxBuad, comboBoxComCheckBit, comboBoxAutoBuad, comboBoxComPar2,
            comboBoxBuadPar, COMList;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel toolStripStatusLabel1, toolStripStatusLabel2, toolStripStatusLabel4, toolStripStatusLabel5;
        private NotifyIcon notifyIcon1;
        private ContextMenuStrip contextMenuNotify;
        private UILight uiLightPWC1, uiLightPWC2, uiLightPWCM, uiLightPWCCharg, stateIndicatorComponent_DOAlarm,
            stateIndicatorComponent_DOBatMode, stateIndicatorComponent_DOBatReady, stateIndicatorComponentDO_SW,
            stateIndicatorComponentDIBatstart, stateIndicatorComponentDI_DevPSts;
        private UIBattery uiBattery2;
        private Button uiImageButtonConnect, ButtonForPCShutDownSet, buttonDownLoad, buttonRestartUPS, buttonFactoryreset,
            buttonServiceInstall, buttonServiceStart, buttonServiceUninstall, buttonServiceStop, buttonInstallComDriver,
            buttonAppBatSave, buttonAppBatSetDefault, buttonAppBatTestRun;
        private ListBox listBoxMessage;
        private SerialPort serialPortX;
        private Timer kernelTimer, timer1, timer2;

        protected override void Dispose(bool disposing)
        {
            if (disposing) components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Places a control on its parent; a text of null leaves the control's own text.
        /// </summary>
        private static T Add<T>(Control parent, T control, int x, int y, int width, string text = null) where T : Control
        {
            control.Location = new Point(x, y);
            control.Width = width;
            if (text != null) control.Text = text;
            parent.Controls.Add(control);
            return control;
        }

        /// <summary>
        /// One register row: caption, "set" box, value to write and the value read back.
        /// </summary>
        private static void Row(Control parent, int y, string caption, Label label, CheckBox check, Control set, TextBox get)
        {
            Add(parent, label, 10, y, 200, caption);
            Add(parent, check, 215, y, 20);
            Add(parent, set, 240, y, 100);
            Add(parent, get, 350, y, 100).ReadOnly = true;
            if (set is TextBox box) box.ReadOnly = true;
        }

        private static ComboBox List(ComboBox comboBox, params string[] items)
        {
            comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBox.Items.AddRange(items);
            return comboBox;
        }

        private void InitializeComponent()
        {
            tabControl1 = new TabControl { Location = new Point(0, 0), Size = new Size(760, 470) };
            tabPageStatus = new TabPage("Status");
            tabPagePar = new TabPage("UPS Parameters");
            tabPageShutDown = new TabPage("PC ShutDown");
            tabPageCom = new TabPage("Communication");
            tabControl1.TabPages.AddRange(new[] { tabPageStatus, tabPagePar, tabPageShutDown, tabPageCom });

            // Status: readings, battery, power-control and I/O lights, connection, messages
            string[] captions = { "Input:", "Output:", "Current:", "Power:", "CA (40021):", "Mode:", "Time remain:", "CA3 (40024):", "State:", "Temperature:" };
            for (int i = 0; i < captions.Length; i++) Add(tabPageStatus, new Label(), 10, 10 + 24 * i, 90, captions[i]);
            VIV = Add(tabPageStatus, new Label(), 100, 10, 120, "  NA");
            VOV = Add(tabPageStatus, new Label(), 100, 34, 120, "  NA");
            COV = Add(tabPageStatus, new Label(), 100, 58, 120, "  NA");
            PowerV = Add(tabPageStatus, new Label(), 100, 82, 120, "  NA");
            CA = Add(tabPageStatus, new Label(), 100, 106, 120, "  NA");
            ControlMode = Add(tabPageStatus, new Label(), 100, 130, 120, "  NA");
            TimeRemain = Add(tabPageStatus, new Label(), 100, 154, 120, "  NA");
            CA3 = Add(tabPageStatus, new Label(), 100, 178, 120, "  NA");
            LabelControlState = Add(tabPageStatus, new Label(), 100, 202, 120, "  NA");
            Text_TempInBox = Add(tabPageStatus, new Label(), 100, 226, 120, "  NA");
            uiBattery2 = Add(tabPageStatus, new UIBattery(), 240, 10, 120);
            uiBattery2.Height = 50;
            labelBatterySoc = Add(tabPageStatus, new Label(), 240, 66, 120, "SOC:");
            labelChargeState = Add(tabPageStatus, new Label(), 240, 90, 120);
            uiLightPWC1 = Add(tabPageStatus, new UILight(), 380, 10, 20);
            uiLightPWC2 = Add(tabPageStatus, new UILight(), 380, 34, 20);
            uiLightPWCM = Add(tabPageStatus, new UILight(), 380, 58, 20);
            uiLightPWCCharg = Add(tabPageStatus, new UILight(), 380, 82, 20);
            labelPowerControl1 = Add(tabPageStatus, new Label(), 405, 10, 100, "P1O");
            labelPowerControl2 = Add(tabPageStatus, new Label(), 405, 34, 100, "P2O");
            labelPowerControlM = Add(tabPageStatus, new Label(), 405, 58, 100, "PCPU");
            labelPowerControlCharg = Add(tabPageStatus, new Label(), 405, 82, 100, "PCharg");
            stateIndicatorComponent_DOAlarm = Add(tabPageStatus, new UILight(), 530, 10, 20);
            stateIndicatorComponent_DOBatMode = Add(tabPageStatus, new UILight(), 530, 34, 20);
            stateIndicatorComponent_DOBatReady = Add(tabPageStatus, new UILight(), 530, 58, 20);
            stateIndicatorComponentDO_SW = Add(tabPageStatus, new UILight(), 530, 82, 20);
            stateIndicatorComponentDIBatstart = Add(tabPageStatus, new UILight(), 530, 106, 20);
            stateIndicatorComponentDI_DevPSts = Add(tabPageStatus, new UILight(), 530, 130, 20);
            captions = new[] { "DO Alarm", "DO BatMode", "DO BatReady", "DO SW", "DI BatStart", "DI DevPSts" };
            for (int i = 0; i < captions.Length; i++) Add(tabPageStatus, new Label(), 555, 10 + 24 * i, 120, captions[i]);
            Add(tabPageStatus, new Label(), 10, 262, 40, "Port:");
            COMList = Add(tabPageStatus, new ComboBox(), 50, 258, 180);
            COMList.TextChanged += COMList_EditValueChanged;
            uiImageButtonConnect = Add(tabPageStatus, new Button(), 240, 252, 36);
            uiImageButtonConnect.Height = 36;
            uiImageButtonConnect.BackgroundImage = global::GarveLix.Properties.Resources.C2;
            uiImageButtonConnect.BackgroundImageLayout = ImageLayout.Stretch;
            uiImageButtonConnect.Click += ButtonConnect_ItemClick;
            // These two save at once on a click, not on CheckedChanged: ParLoad sets them, and a save
            // in the middle of loading would write the fields not loaded yet.
            checkEditAutoConnect = Add(tabPageStatus, new CheckBox(), 290, 258, 120, "Auto connect");
            checkEditAutoConnect.Click += checkEditAutoConnect_Click;
            checkEditAutoHide = Add(tabPageStatus, new CheckBox(), 420, 258, 120, "Auto hide");
            checkEditAutoHide.Click += checkEditAutoHide_Click;
            labelWarning = Add(tabPageStatus, new Label(), 10, 292, 730);
            labelWarning.ForeColor = Color.Red;
            listBoxMessage = Add(tabPageStatus, new ListBox(), 10, 318, 730);
            listBoxMessage.Height = 120;

            // UPS parameters: one row a register
            Add(tabPagePar, new Label(), 10, 10, 200, "Register");
            Add(tabPagePar, new Label(), 240, 10, 100, "Value to set");
            Add(tabPagePar, new Label(), 350, 10, 100, "Read back");
            Row(tabPagePar, 36, "40003 COM parameters", label40003 = new Label(), checkEdit40003 = new CheckBox(), comboBoxComPar2 = List(new ComboBox(), "0", "1 NO", "2 ODD", "3 EVEN"), textEditComparForRead = new TextBox());
            comboBoxComPar2.Width = 48;
            comboBoxBuadPar = Add(tabPagePar, List(new ComboBox(), "0", "1 9600", "2 19200", "3 38400", "4 57600", "5 76800", "6 115200", "7"), 290, 36, 50);
            comboBoxComPar2.SelectedIndex = 1;
            comboBoxBuadPar.SelectedIndex = 6;
            comboBoxComPar2.Enabled = comboBoxBuadPar.Enabled = false;
            Row(tabPagePar, 64, "40005 DC_OUT stop type", label40005 = new Label(), checkEdit40005 = new CheckBox(), textBase40005 = new TextBox(), textEditGet40005 = new TextBox());
            Row(tabPagePar, 92, "40006 Time control (S)", label40006 = new Label(), checkEdit40006 = new CheckBox(), textBase40006 = new TextBox(), textEditGet40006 = new TextBox());
            Row(tabPagePar, 120, "40007 Current control (mA)", label40007 = new Label(), checkEdit40007 = new CheckBox(), textBase40007 = new TextBox(), textEditGet40007 = new TextBox());
            Row(tabPagePar, 148, "40008 Dev.Pst level", label40008 = new Label(), checkEdit40008 = new CheckBox(), textBase40008 = new TextBox(), textEditGet40008 = new TextBox());
            Row(tabPagePar, 176, "40009 SW decision type", label40009 = new Label(), checkEdit40009 = new CheckBox(), textBaseSet40009 = new TextBox(), textEditGet40009 = new TextBox());
            Row(tabPagePar, 204, "40010 SW power (%)", label40010 = new Label(), checkEdit40010 = new CheckBox(), textBaseSet40010 = new TextBox(), textEditGet40010 = new TextBox());
            Row(tabPagePar, 232, "40011 SW delay (S)", label40011 = new Label(), checkEdit40011 = new CheckBox(), textBaseSet40011 = new TextBox(), textEditGet40011 = new TextBox());
            Row(tabPagePar, 260, "40012 SW level", label40012 = new Label(), checkEdit40012 = new CheckBox(), textBase40012 = new TextBox(), textEditGet40012 = new TextBox());
            Row(tabPagePar, 288, "40013 SW duration (S)", label40013 = new Label(), checkEdit40013 = new CheckBox(), textBase40013 = new TextBox(), textEditGet40013 = new TextBox());
            Row(tabPagePar, 316, "40014 Recall during shutdown", label40014 = new Label(), checkEdit40014 = new CheckBox(), textBase40014 = new TextBox(), textEditGet40014 = new TextBox());
            Row(tabPagePar, 344, "40015 DC_OUT power (%)", label40015 = new Label(), checkEdit40015 = new CheckBox(), textBase40015 = new TextBox(), textEditGet40015 = new TextBox());
            checkEdit40003.CheckedChanged += checkEdit40003_CheckedChanged;
            checkEdit40005.CheckedChanged += checkEdit40005_CheckedChanged;
            checkEdit40006.CheckedChanged += checkEdit40006_CheckedChanged;
            checkEdit40007.CheckedChanged += checkEdit40007_CheckedChanged;
            checkEdit40008.CheckedChanged += checkEdit40008_CheckedChanged;
            checkEdit40009.CheckedChanged += checkEdit40009_CheckedChanged;
            checkEdit40010.CheckedChanged += checkEdit40010_CheckedChanged;
            checkEdit40011.CheckedChanged += checkEdit40011_CheckedChanged;
            checkEdit40012.CheckedChanged += checkEdit40012_CheckedChanged;
            checkEdit40013.CheckedChanged += checkEdit40013_CheckedChanged;
            checkEdit40014.CheckedChanged += checkEdit40014_CheckedChanged;
            checkEdit40015.CheckedChanged += checkEdit40015_CheckedChanged;
            buttonDownLoad = Add(tabPagePar, new Button(), 480, 36, 130, "Set parameters");
            buttonDownLoad.Click += buttonDownLoad_ItemClick;
            buttonRestartUPS = Add(tabPagePar, new Button(), 480, 76, 130, "Restart UPS");
            buttonRestartUPS.Click += buttonRestartUPS_Click;
            buttonFactoryreset = Add(tabPagePar, new Button(), 480, 116, 130, "Factory reset");
            buttonFactoryreset.Click += buttonFactoryreset_Click;

            // PC shutdown, the script run before it, the run log
            checkEditPCShutDown = Add(tabPageShutDown, new CheckBox(), 10, 10, 400, "Shut down the PC on power loss");
            checkEditPCShutDown.CheckedChanged += checkEditPCShutDown_CheckedChanged;
            comboBoxPcSoftCtrlMode = Add(tabPageShutDown, List(new ComboBox(), "Time delay", "SOC", "UPS signal"), 10, 40, 160);
            comboBoxPcSoftCtrlMode.SelectedIndexChanged += comboBoxPcSoftCtrlMode_SelectedIndexChanged;
            textEditShutTimeLen = Add(tabPageShutDown, new TextBox(), 180, 40, 60);
            labelShutTimeLenEx = Add(tabPageShutDown, new Label(), 245, 43, 250, "S after power loss");
            textEditShutSoc = Add(tabPageShutDown, new TextBox(), 180, 40, 60);
            labelShutSocEx = Add(tabPageShutDown, new Label(), 245, 43, 250, "% SOC on battery");
            checkEditPcShutDownCanel = Add(tabPageShutDown, new CheckBox(), 10, 70, 400, "Cancel the shutdown when power returns");
            checkEditPcShutDownCanel.CheckedChanged += checkEditPcShutDownCanel_CheckedChanged;
            Add(tabPageShutDown, new Label(), 10, 113, 140, "Before-shutdown script:");
            textBoxAppBatPath = Add(tabPageShutDown, new TextBox(), 150, 110, 340);
            Add(tabPageShutDown, new Label(), 10, 141, 140, "Parameters:");
            textBoxAppBatPar = Add(tabPageShutDown, new TextBox(), 150, 138, 340);
            buttonAppBatSave = Add(tabPageShutDown, new Button(), 500, 108, 75, "Save");
            buttonAppBatSave.Click += buttonAppBatSave_Click;
            buttonAppBatSetDefault = Add(tabPageShutDown, new Button(), 580, 108, 75, "Default");
            buttonAppBatSetDefault.Click += buttonAppBatSetDefault_Click;
            buttonAppBatTestRun = Add(tabPageShutDown, new Button(), 660, 108, 75, "Test run");
            buttonAppBatTestRun.Click += buttonAppBatTestRun_Click;
            checkEditIsNeedRunMessage = Add(tabPageShutDown, new CheckBox(), 10, 180, 400, "Write the run log every 2 s");
            Add(tabPageShutDown, new Label(), 10, 211, 140, "Log path:");
            textBoxAppLogPath = Add(tabPageShutDown, new TextBox(), 150, 208, 340);

            // Serial port, ADS, JSON info, service
            captions = new[] { "Baud rate:", "Parity:", "Auto baud:", "RS485 ID:" };
            for (int i = 0; i < captions.Length; i++) Add(tabPageCom, new Label(), 10, 13 + 28 * i, 90, captions[i]);
            comboBoxBuad = Add(tabPageCom, new ComboBox(), 100, 10, 120);
            comboBoxBuad.Items.AddRange(new object[] { "9600", "19200", "38400", "57600", "76800", "115200" });
            comboBoxComCheckBit = Add(tabPageCom, List(new ComboBox(), "NO", "ODD", "EVEN"), 100, 38, 120);
            comboBoxAutoBuad = Add(tabPageCom, List(new ComboBox(), "YES", "NO"), 100, 66, 120);
            comboBoxAutoBuad.SelectedIndex = 1;
            textBoxRS485DevID = Add(tabPageCom, new TextBox(), 100, 94, 120);
            textBoxRS485DevID.TextChanged += editNode_EditValueChanged;
            checkBoxADS_Enable = Add(tabPageCom, new CheckBox(), 10, 130, 300, "ADS push to the PLC");
            captions = new[] { "AMS Net ID:", "IP address:", "Port:", "Variable prefix:" };
            for (int i = 0; i < captions.Length; i++) Add(tabPageCom, new Label(), 10, 161 + 28 * i, 90, captions[i]);
            textBoxADSAMSNetID = Add(tabPageCom, new TextBox(), 100, 158, 160);
            textBoxADS_IPAddr = Add(tabPageCom, new TextBox(), 100, 186, 160);
            textBoxADS_Port = Add(tabPageCom, new TextBox(), 100, 214, 160);
            textBoxADS_VarPre = Add(tabPageCom, new TextBox(), 100, 242, 160);
            checkBoxJsonInfo_Enable = Add(tabPageCom, new CheckBox(), 10, 278, 300, "Write the JSON info file");
            Add(tabPageCom, new Label(), 10, 309, 90, "JSON path:");
            textBoxJsoninfo_Path = Add(tabPageCom, new TextBox(), 100, 306, 340);
            checkBoxWarningFormTop = Add(tabPageCom, new CheckBox(), 10, 342, 400, "Warning window on disconnect");
            buttonServiceInstall = Add(tabPageCom, new Button(), 480, 10, 150, "Install service");
            buttonServiceInstall.Click += buttonServiceInstall_Click;
            buttonServiceStart = Add(tabPageCom, new Button(), 480, 45, 150, "Start service");
            buttonServiceStart.Click += buttonServiceStart_Click;
            buttonServiceStop = Add(tabPageCom, new Button(), 480, 80, 150, "Stop service");
            buttonServiceStop.Click += buttonServiceStop_Click;
            buttonServiceUninstall = Add(tabPageCom, new Button(), 480, 115, 150, "Uninstall service");
            buttonServiceUninstall.Click += buttonServiceUninstall_Click;
            buttonInstallComDriver = Add(tabPageCom, new Button(), 480, 150, 150, "Install COM driver");
            buttonInstallComDriver.Click += buttonInstallComDriver_Click;

            ButtonForPCShutDownSet = Add(this, new Button(), 630, 474, 120, "Save settings");
            ButtonForPCShutDownSet.Click += ParSaveButton_Click;
            toolStripStatusLabel1 = new ToolStripStatusLabel();
            toolStripStatusLabel2 = new ToolStripStatusLabel("HW:");
            toolStripStatusLabel4 = new ToolStripStatusLabel("SW:");
            toolStripStatusLabel5 = new ToolStripStatusLabel("T:0  R:0");
            statusStrip1 = new StatusStrip();
            statusStrip1.Items.AddRange(new ToolStripItem[] { toolStripStatusLabel1, toolStripStatusLabel2, toolStripStatusLabel4, toolStripStatusLabel5 });

            contextMenuNotify = new ContextMenuStrip(components);
            contextMenuNotify.Items.Add("View", null, View_Click);
            contextMenuNotify.Items.Add("Exit", null, Exit_Click);
            notifyIcon1 = new NotifyIcon(components) { Icon = SystemIcons.Application, Text = "UPS", ContextMenuStrip = contextMenuNotify, Visible = true };
            notifyIcon1.DoubleClick += NotifyDoubleClick;
            serialPortX = new SerialPort(components);
            serialPortX.DataReceived += serialPortX_DataReceived;
            kernelTimer = new Timer(components) { Interval = 1000 };
            kernelTimer.Tick += kernelTimer_Tick;
            timer1 = new Timer(components) { Interval = 1000 };
            timer1.Tick += timer1_Tick;
            timer2 = new Timer(components) { Interval = 1000 };
            timer2.Tick += timer2_Tick;

            ClientSize = new Size(760, 530);
            Controls.Add(tabControl1);
            Controls.Add(statusStrip1);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            Text = "UPS Monitor";
            FormClosing += MainForm_FormClosing;
            FormClosed += MainForm_FormClosed;
            SizeChanged += MainFormSizeChanged;
        }
    }
}
