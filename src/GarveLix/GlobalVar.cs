/*
 * Holds the app-wide settings object and UPS readings, along with logging and crash handlers that
 * write plain text files. Three log writers share one pattern: make sure the folder exists, append
 * a line, then reopen the file and empty it once it passes 10,000,000 bytes. The two
 * unhandled-exception handlers and the Exception overload format the type, message and stack
 * trace, and pass the text to the string writeErrorLog. SYSCFG keeps every setting as a string,
 * with defaults from its constructor. UPSINFO holds seven UInt32 readings and can save them as
 * JSON.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace GarveLix
{
    /// <summary>
    /// 项目全局变量
    /// </summary>
    public static class GlobalVar
    {



        /// <summary>
        /// 写异常日志
        /// </summary>
        /// <param name="str"></param>
        public static void writeErrorLog(string str)
        {
            // Any exception here is swallowed, so an entry that cannot be written is lost without
            // notice.
            try
            {
                //判断文件夹是否存在，确保存储路径存在

                if (!Directory.Exists(SysCfg.ErrLogPathFolder))
                {
                    // CreateDirectory also builds any missing parent folders.
                    Directory.CreateDirectory(SysCfg.ErrLogPathFolder);
                }

                using (StreamWriter sr = new StreamWriter(SysCfg.ErrLogPath, true))
                {
                    // The timestamp uses the current culture's date and time format and is
                    // followed by two spaces and the text.
                    sr.Write(DateTime.Now.ToLocalTime());
                    sr.Write("  ");
                    sr.WriteLine(str);
                    sr.Close();
                };

                // The file is reopened only to measure and trim it, and Length already includes
                // the line just appended.
                FileStream fileStream1 = File.Open(SysCfg.ErrLogPath, FileMode.OpenOrCreate, FileAccess.Write);
                // The check runs after the append, so the entry that crosses the limit is cleared
                // with the rest. A 9,999,990-byte file plus a 50-byte entry reaches 10,000,040 and
                // is emptied to 0 bytes.
                if (fileStream1.Length> 10000000)
                {
                    fileStream1.Seek(0, SeekOrigin.Begin);
                    // SetLength(0) drops all content, and no backup or rotated file is kept.
                    fileStream1.SetLength(0);
                    fileStream1.Flush();
                }
                fileStream1.Close();
            }
            catch { }
        }


        /// <summary>
        /// 写消息日志
        /// </summary>
        /// <param name="str"></param>
        public static void writeMessage(string str)
        {
            // Same pattern as writeErrorLog but with no timestamp, so callers add their own;
            // addMessage in MainForm prefixes one.
            try
            {
                //判断文件夹是否存在，确保存储路径存在
                if (!Directory.Exists(SysCfg.MessageLogPathFolder))
                {
                    Directory.CreateDirectory(SysCfg.MessageLogPathFolder);
                }
                using (StreamWriter sr = new StreamWriter(SysCfg.MessageLogPath, true))
                {
                    sr.WriteLine(str);
                    sr.Close();
                }
                FileStream fileStream1 = File.Open(SysCfg.MessageLogPath, FileMode.OpenOrCreate, FileAccess.Write);
                if (fileStream1.Length > 10000000)
                {
                    fileStream1.Seek(0, SeekOrigin.Begin);
                    fileStream1.SetLength(0);
                    fileStream1.Flush();
                }
                fileStream1.Close();
            }
            catch
            {

            }
        }

        /// <summary>
        /// 写运行消息
        /// </summary>
        /// <param name="str"></param>
        public static void writeRunMessage(string str)
        {
            // Run-log counterpart of writeMessage. MainForm.WriteRunLog supplies the timestamped
            // line and calls this only when its checkbox is checked.
            try
            {
                //判断文件夹是否存在，确保存储路径存在
                if (!Directory.Exists(SysCfg.RunMessageLogPathFolder))
                {
                    Directory.CreateDirectory(SysCfg.RunMessageLogPathFolder);
                }
                using (StreamWriter sr = new StreamWriter(SysCfg.RunMessageLogPath, true))
                {
                    sr.WriteLine(str);
                    sr.Close();
                }
                // Same 10,000,000-byte trim as the other two logs, applied to the run log.
                FileStream fileStream1 = File.Open(SysCfg.RunMessageLogPath, FileMode.OpenOrCreate, FileAccess.Write);
                if (fileStream1.Length > 10000000)
                {
                    fileStream1.Seek(0, SeekOrigin.Begin);
                    fileStream1.SetLength(0);
                    fileStream1.Flush();
                }
                fileStream1.Close();
            }
            catch
            {

            }
        }



        /// <summary>
        /// 异常处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            string shuchu = "";
            // The header carries the time of logging, not the time the exception was raised.
            string st = "出现应用程序未处理的异常：" + System.DateTime.Now.ToString() + "\r\n";
            Exception oe = e.Exception;
            // When e.Exception is null, the fallback formats the event args object itself.
            if (oe != null)
            {
                shuchu = string.Format(st + "异常类型：{0}\r\n异常消息：{1}\r\n异常信息：{2}\r\n",
                    oe.GetType().Name, oe.Message, oe.StackTrace);
            }
            else
            {
                shuchu = string.Format("应用程序线程错误:{0}", e);
            }

            //判断文件夹是否存在

            if (!Directory.Exists(SysCfg.ErrLogPathFolder))
            {
                Directory.CreateDirectory(SysCfg.ErrLogPathFolder);
            }

            // writeErrorLog adds its own timestamp in front, so the entry shows the time twice:
            // once before the text and once in the header.
            writeErrorLog(shuchu);

        }

        /// <summary>
        /// 异常处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Builds the same three-field report as Application_ThreadException, with a different
            // header text. It covers exceptions that no handler caught on any thread.
            string shuchu = "";
            string st = "modbus出现应用程序未处理的异常：" + System.DateTime.Now.ToString() + "\r\n";
            Exception ex = (Exception)e.ExceptionObject;
            if (ex != null)
            {
                shuchu = string.Format(st + "异常类型：{0}\r\n异常消息：{1}\r\n异常信息：{2}\r\n",
                    ex.GetType().Name, ex.Message, ex.StackTrace);
            }
            else
            {
                shuchu = string.Format("应用程序线程错误:{0}", e);
            }
            //判断文件夹是否存在

            if (!Directory.Exists(SysCfg.ErrLogPathFolder))
            {
                Directory.CreateDirectory(SysCfg.ErrLogPathFolder);
            }
            writeErrorLog(shuchu);

        }

        /// <summary>
        /// 写错误日志
        /// </summary>
        /// <param name="ex"></param>
        public static void writeErrorLog(Exception ex)
        {

            // Turns an Exception into the same report text that the two handlers above build.
            string shuchu = "";
            string st = "出现应用程序未处理的异常：" + DateTime.Now + "\r\n";
            if (ex != null)
            {
                shuchu = string.Format(st + "异常类型：{0}\r\n异常消息：{1}\r\n异常信息：{2}\r\n",
                    ex.GetType().Name, ex.Message, ex.StackTrace);

            }
            else
            {
                // With a null ex, Format renders the null argument as empty, so the entry is the
                // fallback label followed by nothing.
                shuchu = string.Format("应用程序线程错误:{0}", ex);
            }
            // The argument is a string, so this call picks the string overload and does not call
            // itself.
            writeErrorLog(shuchu);

        }



        /// <summary>
        /// 系统配置
        /// </summary>
        public static SYSCFG SysCfg = new SYSCFG();

        /// <summary>
        /// UPS 基础信息
        /// </summary>
        public static UPSINFO UPSInfo = new UPSINFO();


    }


    /// <summary>
    /// 保存在系统配置文件
    /// </summary>
    public class SYSCFG
    {
        /// <summary>
        /// 异常日志路径
        /// </summary>
        public string ErrLogPathFolder { get; set; }
        /// <summary>
        /// 异常日志路径
        /// </summary>
        public string ErrLogPath { get; set; }
        /// <summary>
        /// 消息日志路径
        /// </summary>
        public string MessageLogPathFolder { get; set; }

        /// <summary>
        /// 消息日志路径
        /// </summary>
        public string MessageLogPath { get; set; }

        /// <summary>
        /// 运行日志路径
        /// </summary>
        public string RunMessageLogPathFolder { get; set; }

        /// <summary>
        /// 运行日志路径
        /// </summary>
        public string RunMessageLogPath { get; set; }

        /// <summary>
        /// 批处理路径
        /// </summary>
        public string AppBatPathFolder { get; set; }

        /// <summary>
        /// 工作日志存储路径
        /// </summary>
        public string textBoxAppLogPath { get; set; }


        /// <summary>
        /// 系统配置文件路径
        /// </summary>
        public string SysCfgJsonPath { get; set; }

        /// <summary>
        /// 关机延时时间
        /// </summary>
        public string textEditShutTimeLen { get; set; } = "20";
        /// <summary>
        /// 关机电量
        /// </summary>
        public string textEditShutSoc { get; set; } = "85";
        /// <summary>
        /// 触发关机
        /// </summary>
        public string checkEditPCShutDown { get; set; } = "1";
        /// <summary>
        /// 关机方式
        /// </summary>
        public string comboBoxPcSoftCtrlMode { get; set; } = "2";
        /// <summary>
        /// 取消是保持断电
        /// </summary>
        public string checkEditPcShutDownCanel { get; set; } = "0";
        /// <summary>
        /// 是否展示运行时候的日志
        /// </summary>
        public string checkEditIsNeedRunMessage { get; set; } = "True";

        #region 232 and 485 Config NNNNNNNNNNNNNNNNN-

        /// <summary>
        /// 波特率配置
        /// </summary>
        public string comboBoxBuad { get; set; } = "115200";


        /// <summary>
        /// 串口校验位
        /// </summary>
        public string comboBoxComCheckBit { get; set; } = "True";

        /// <summary>
        /// 是否自动隐藏
        /// </summary>
        public string checkEditAutoHide { get; set; } = "True";

        /// <summary>
        /// 是否自动连接串口
        /// </summary>
        public string checkEditAutoConnect { get; set; } = "True";
        #endregion --------------------

        #region Beckoff相关配置 NNNNNNNNNNNNNNNNN-
        //倍福ADS通信
        /// <summary>
        /// 是否打开ADS通信
        /// </summary>
        public string checkBoxADS_Enable { get; set; } = "False";
        /// <summary>
        /// 使能Json文件写入 
        /// </summary>
        public string checkBoxJsonInfo_Enable { get; set; } = "False";

        /// <summary>
        /// 告警窗口置顶
        /// </summary>
        public string checkBoxWarningFormTop { get; set; } = "False";
        /// <summary>
        /// 485设备ID
        /// </summary>
        public string textBoxRS485DevID { get; set; } = "1";
        /// <summary>
        /// 告警目的路径
        /// </summary>
        public string textBoxAppBatPath { get; set; } = "";
        /// <summary>
        /// 告警带的参数
        /// </summary>
        public string textBoxAppBatPar { get; set; } = "";
        /// <summary>
        /// 倍福配置的AMSNetID
        /// </summary>
        public string textBoxADS_AMSNetID { get; set; } = "203.0.113.1.1.1";
        /// <summary>
        /// 倍福的IP
        /// </summary>
        public string textBoxADS_IPAddr { get; set; } = "127.0.0.1";
        /// <summary>
        /// 倍福的端口
        /// </summary>
        public string textBoxADS_Port { get; set; } = "851";
        /// <summary>
        /// 倍福的变量名称前缀
        /// </summary>
        public string textBoxADS_VarPre { get; set; } = "ESUPS";
        #endregion --------------------
        /// <summary>
        /// Json文件保存
        /// </summary>
        public string textBoxJsoninfo_Path { get; set; } = "";


        /// <summary>
        /// 初始化程序配置
        /// </summary>
        public SYSCFG()
        {
            // Constructor assignments run after the property initializers, so where the two differ
            // these values win. checkEditIsNeedRunMessage starts as "0" rather than "True",
            // checkBoxWarningFormTop as "True" rather than "False", and comboBoxComCheckBit as
            // "NO" rather than "True".
            textEditShutTimeLen = "20";
            textEditShutSoc = "85";
            checkEditPCShutDown = "1";
            comboBoxPcSoftCtrlMode = "2";
            checkEditPcShutDownCanel = "0";
            checkEditIsNeedRunMessage = "0";

            checkBoxADS_Enable = "False";
            checkBoxJsonInfo_Enable = "False";
            checkBoxWarningFormTop = "True";

            comboBoxBuad = "115200";
            comboBoxComCheckBit = "NO";
            textBoxRS485DevID = "1";


            textBoxAppBatPath = "";
            textBoxAppBatPar = "";
            textBoxADS_IPAddr = "127.0.0.1";
            textBoxADS_Port = "851";
            // textBoxADS_AMSNetID, checkEditAutoHide and checkEditAutoConnect are not set in this
            // constructor, so they keep their initializer values.
            textBoxADS_VarPre = "ESUPS";

            // All paths below sit under one fixed data folder. The log writers and
            // JsonConfigManager create the folders they need when they write.
            textBoxAppLogPath = @"C:\SmartUPS\AppData\";

            ErrLogPathFolder = @"C:\SmartUPS\AppData\ErrLog";
            ErrLogPath = @"C:\SmartUPS\AppData\ErrLog\ErrLog.txt";

            MessageLogPathFolder = @"C:\SmartUPS\AppData\MessageLog";
            MessageLogPath = @"C:\SmartUPS\AppData\MessageLog\MessageLog.txt";

            RunMessageLogPathFolder = @"C:\SmartUPS\AppData\RunLog";
            RunMessageLogPath = @"C:\SmartUPS\AppData\RunLog\RunLog.txt";

            AppBatPathFolder = @"C:\SmartUPS\AppData\";

            textBoxJsoninfo_Path= @"C:\SmartUPS\AppData\UPSRunInfo.json";
            // If a SYSCFG is read with System.Text.Json, this constructor runs first, so any
            // property missing from the file keeps the value set here.
            SysCfgJsonPath = @"C:\SmartUPS\AppData\UPSCfg.json";

        }
    }

    /// <summary>
    /// UPS信息集合
    /// </summary>
    public class UPSINFO
    {
        /// <summary>
        /// 输入电压
        /// </summary>
        public UInt32 UPSVolIn { get; set; } = 0x00;

        /// <summary>
        /// 输出电压
        /// </summary>
        public UInt32 UPSVolOut { get; set; } = 0x00;
        /// <summary>
        /// 输出电流
        /// </summary>
        public UInt32 UPSCurrent { get; set; } = 0x00;

        /// <summary>
        /// UPS电池SOC
        /// </summary>
        public UInt32 UPSBatterySOC { get; set; } = 0x00;

        /// <summary>
        /// UPS充电状态 0 表示未充电 1表示充电
        /// </summary>
        public UInt32 UPSChargState { get; set; } = 0x00;

        /// <summary>
        /// 状态标志位 输入状态 输出状态
        /// </summary>
        public UInt32 UPSInput { get; set; } = 0x00;
        /// <summary>
        /// 状态标志位 输入状态 输出状态
        /// </summary>
        public UInt32 UPSOutput { get; set; } = 0x00;


        /// <summary>
        /// 初始化实例
        /// </summary>
        public UPSINFO()
        {
        }

        /// <summary>
        /// 保存UPS基础信息到文件
        /// </summary>
        public void SaveToFile()
        {
            // Any failure is discarded, including the InvalidOperationException that
            // JsonConfigManager raises for a failed write, so a failed save leaves no message.
            try
            {
                // The seven properties are written with camelCase names, so UPSVolIn becomes
                // upsVolIn in the file.
                JsonConfigManager.SaveToFile(this, GlobalVar.SysCfg.textBoxJsoninfo_Path);
            }
            catch { }
        }
    }
}
