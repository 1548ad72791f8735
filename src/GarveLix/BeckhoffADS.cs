/*
 * Pushes UPS readings from GlobalVar.UPSInfo to a Beckhoff PLC over ADS about once a second.
 * MainForm copies its settings into the static fields and starts ThreadLoop on a background
 * thread, and that loop calls ADS_Cycle whenever ADS_Enable is set. Each cycle opens a fresh
 * TcAdsClient and writes a counter and seven UPS values to symbols named VarPre plus a fixed
 * suffix, then disposes the client. The statics are read anew on every cycle, so changed settings
 * take effect on the next pass.
 */
#define HMI

using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using TwinCAT.Ads;


namespace GarveLix
{
    /// <summary>
    /// 与倍福PLC通信相关
    /// </summary>
    /// <remarks>
    /// BeckhoffADS类用于处理与倍福PLC的通信逻辑，周期性地把UPS信息写入PLC变量。
    /// </remarks>
    class BeckhoffADS
    {
        /// <summary>
        /// PLC的IP地址
        /// </summary>
        public static string IPAddr = "127.0.0.1:8002";

        /// <summary>
        /// PLC的端口
        /// </summary>
        public static string IPPort = "851";

        /// <summary>
        /// AMS网络ID
        /// </summary>
        public static string AmsNetID = "203.0.113.1.1.1";

        /// <summary>
        /// 变量前缀
        /// </summary>
        public static string VarPre = "ESUPS";
        /// <summary>
        /// 本地UPS计数器
        /// </summary>
        public static UInt32 UPSCounter = 0;
        /// <summary>
        /// 远端UPS计数器
        /// </summary>
        public static UInt32 UPSCounterR = 0;

        /// <summary>
        /// 线程位置
        /// </summary>
        public static Thread ThreadP = null;
        /// <summary>
        /// 线程位置
        /// </summary>
        public static ParameterizedThreadStart ThreadStartP = null;

        /// <summary>
        /// 上电使能
        /// </summary>
        public static bool ADS_Enable = false;

        /// <summary>
        /// Json信息使能
        /// </summary>
        public static bool JsonInfo_Enable = false;

        /// <summary>
        /// 发送次数
        /// </summary>
        public static uint SendCount = 0;


        /// <summary>
        /// 线程循环
        /// </summary>
        /// <param name="obj"></param>
        public static void ThreadLoop(object obj)
        {
            // Runs for the life of the process, and obj is not read. One pass sleeps 1000 ms, or
            // 1020 ms with JsonInfo_Enable set, plus the time the cycle itself takes.
            while (true)
            {

                if (ADS_Enable)
                {
                    try
                    {
                        // Blocks until the cycle ends. Any exception, which Wait wraps in an
                        // AggregateException, is dropped and the loop carries on.
                        ADS_Cycle().Wait();

                    }
                    catch
                    {
                    }
                }
                else
                {
                    // While disabled the count is held at zero, so it restarts from zero when ADS
                    // is switched back on.
                    SendCount = 0;
                }
                if (JsonInfo_Enable)
                    Thread.Sleep(20);
                Thread.Sleep(1000);
            }

        }

        /// <summary>
        /// 分设备处理
        /// </summary>
        /// <returns>异步当前</returns>
        public static async Task ADS_Cycle()
        {
            // The client is created and disposed on every cycle, so each pass opens and closes its
            // own ADS connection.
            using (TcAdsClient client = new TcAdsClient())
            {
                /***********连接PLC**************/
                try
                {
                    // Both settings are parsed on each cycle, so a non-numeric port text or a
                    // malformed net ID ends the cycle before any write and leaves SendCount
                    // unchanged.
                    client.Connect(new AmsNetId(AmsNetID), Convert.ToInt32(IPPort));
                }
                catch
                {
                    return; //若是传入的获取参数有错误则退会
                }

                int resultHandle;

                /******************UPS 基础信息写入***********************/
                //UPS计数写入
                try
                {
                    // Each symbol has its own try, so a missing or mistyped PLC variable skips
                    // only that write and the others still go out. With VarPre "ESUPS" this
                    // resolves "ESUPS.UPSCounter".
                    resultHandle = client.CreateVariableHandle(VarPre + ".UPSCounter");
                    // The current value is sent and then incremented, so the first write sends 0.
                    // The increment is done while the argument is evaluated, so a WriteAny that
                    // throws still advances the counter. As a UInt32 it wraps to 0 after
                    // 4294967295 in the default unchecked context.
                    client.WriteAny(resultHandle, UPSCounter++); //计数每次增加1 
                    client.DeleteVariableHandle(resultHandle);
                    // Counted only when create, write and delete all succeed. A clean cycle adds
                    // 8, so three clean cycles give 24.
                    SendCount++;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }

                //UPS信息写入
                try
                {
                    // Each value is read from GlobalVar.UPSInfo at the moment of its own write.
                    // Every value is a UInt32, so each PLC symbol has to accept a 4-byte unsigned
                    // value.
                    resultHandle = client.CreateVariableHandle(VarPre + ".UPSVolIn");
                    client.WriteAny(resultHandle, GlobalVar.UPSInfo.UPSVolIn);
                    client.DeleteVariableHandle(resultHandle);
                    SendCount++;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }

                try
                {
                    resultHandle = client.CreateVariableHandle(VarPre + ".UPSVolOut");
                    client.WriteAny(resultHandle, GlobalVar.UPSInfo.UPSVolOut);
                    client.DeleteVariableHandle(resultHandle);
                    SendCount++;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
                try
                {
                    resultHandle = client.CreateVariableHandle(VarPre + ".UPSCurrent");
                    client.WriteAny(resultHandle, GlobalVar.UPSInfo.UPSCurrent);
                    client.DeleteVariableHandle(resultHandle);
                    SendCount++;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
                try
                {
                    resultHandle = client.CreateVariableHandle(VarPre + ".UPSBatterySOC");
                    client.WriteAny(resultHandle, GlobalVar.UPSInfo.UPSBatterySOC);
                    client.DeleteVariableHandle(resultHandle);
                    SendCount++;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }

                try
                {
                    // The PLC symbol is spelled UPSChargeState, while the source property is
                    // UPSChargState.
                    resultHandle = client.CreateVariableHandle(VarPre + ".UPSChargeState");
                    client.WriteAny(resultHandle, GlobalVar.UPSInfo.UPSChargState);
                    client.DeleteVariableHandle(resultHandle);
                    SendCount++;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }

                try
                {
                    // The PLC symbols UPSDi and UPSDo take the UPSInput and UPSOutput properties.
                    resultHandle = client.CreateVariableHandle(VarPre + ".UPSDi");
                    client.WriteAny(resultHandle, GlobalVar.UPSInfo.UPSInput);
                    client.DeleteVariableHandle(resultHandle);
                    SendCount++;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }

                try
                {
                    resultHandle = client.CreateVariableHandle(VarPre + ".UPSDo");
                    client.WriteAny(resultHandle, GlobalVar.UPSInfo.UPSOutput );
                    client.DeleteVariableHandle(resultHandle);
                    SendCount++;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            }

        }

    }
}
