/*
 * Polls a Modbus RTU slave over a serial port, mirroring 47 consecutive holding registers into the
 * static Get fields and writing them from the static Set fields. MBRefresh drives each exchange.
 * It first drains waiting bytes through MBDataReceive and turns a validated reply into a status.
 * It then sends one frame: the oldest queued command, or a read of the whole block when nothing is
 * queued. MBDataReceive checks incoming bytes against the function code and register offset
 * recorded for the last frame sent. Until MBInit supplies an open port, MBRefresh only reports
 * UnConnect.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Reflection;

namespace GarveLix
{
    /// <summary>
    /// Modbus RTU 主站：功能码 3 读取 39990 起的 47 个保持寄存器，功能码 16 写入同一段
    /// </summary>
    public static class Modbus
    {
        public enum MBStatus { StartConnect, Connect, ConnectIsOk, NextWrite, UnConnect }

        /// <summary>
        /// 读取映像：第 i 个寄存器的地址为 39989 + i
        /// </summary>
        public static ushort Get_1_39990, Get_2_39991, Get_3_39992, Get_4_39993, Get_5_39994, Get_6_39995, Get_7_39996, Get_8_39997,
            Get_9_39998, Get_10_39999, Get_11_40000, Get_12_40001, Get_13_40002, Get_14_40003, Get_15_40004, Get_16_40005,
            Get_17_40006, Get_18_40007, Get_19_40008, Get_20_40009, Get_21_40010, Get_22_40011, Get_23_40012, Get_24_40013,
            Get_25_40014, Get_26_40015, Get_27_40016_VolI, Get_28_40017, Get_29_40018_VolO, Get_30_40019_Current, Get_31_40020, Get_32_40021,
            Get_33_40022, Get_34_40023, Get_35_40024, Get_36_40025, Get_37_40026_Soc, Get_38_40027, Get_39_40028, Get_40_40029,
            Get_41_40030, Get_42_40031, Get_43_40032, Get_44_40033, Get_45_40034, Get_46_40035, Get_47_40036;

        /// <summary>
        /// 写入映像：按序号写入 39990 起的寄存器（Set27 之后名称中的地址比实际大 1）
        /// </summary>
        public static ushort Set1_39990, Set2_39991, Set3_39992, Set4_39993, Set5_39994, Set6_39995, Set7_39996, Set8_39997,
            Set9_39998, Set10_39999, Set11_40000, Set12_40001, Set13_40002, Set14_40003, Set15_40004, Set16_40005,
            Set17_40006, Set18_40007, Set19_40008, Set20_40009, Set21_40010, Set22_40011, Set23_40012, Set24_40013,
            Set25_40014, Set26_40015, Set27_40017, Set28_40018, Set29_40019, Set30_40020, Set31_40021, Set32_40022,
            Set33_40023, Set34_40024, Set35_40025, Set36_40026, Set37_40027, Set38_40028, Set39_40029, Set40_40030,
            Set41_40031, Set42_40032, Set43_40033, Set44_40034, Set45_40035, Set46_40036, Set47_40037;

        /// <summary>
        /// 485 设备节点号
        /// </summary>
        public static ushort gNode = 1;
        /// <summary>
        /// Counts frames written without an exception; RevFrameCount counts replies that passed the
        /// CRC check, so the gap between them is the number of frames left unanswered.
        /// </summary>
        public static uint SendFrameCount = 0;
        public static uint RevFrameCount = 0;
        /// <summary>
        /// 未收到应答的秒数，由主界面清零和累加
        /// </summary>
        public static int UnRevCountLast = 0;
        /// <summary>
        /// 1 = 刚连接上，由主界面显示后清零
        /// </summary>
        public static int NeedChangeToConnect = 0;
        /// <summary>
        /// 下一次写入时恢复出厂设置（39992 = 1）
        /// </summary>
        public static bool IsNeedFactoryReset = false;
        /// <summary>
        /// Assigned by MBInit; while it is null or closed, MBRefresh reads and sends nothing.
        /// </summary>
        public static SerialPort ComPort = null;

        private const ushort StartAddr = 39990;
        private const int RegCount = 47;
        /// <summary>
        /// Index i in either array is the field for register StartAddr + i, so frames and replies
        /// address fields by offset rather than by name.
        /// </summary>
        private static readonly FieldInfo[] GetRegs = Regs("Get_"), SetRegs = Regs("Set");
        /// <summary>
        /// A FIFO queue of {address, function code} pairs; MBRefresh removes and sends one entry
        /// per call.
        /// </summary>
        private static readonly List<ushort[]> CmdList = new List<ushort[]>();
        /// <summary>
        /// Collects reply bytes across MBDataReceive calls until a whole frame is present; its lock
        /// also covers SentFunc and SentFirst.
        /// </summary>
        private static readonly List<byte> RevBuf = new List<byte>();
        private static byte SentFunc;
        private static int SentFirst;
        /// <summary>
        /// RevOk marks a CRC-valid reply not yet reported. IsConnected is cleared only by MBInit,
        /// so Connect is reported once after each MBInit and ConnectIsOk after that.
        /// </summary>
        private static bool IsConnected, RevOk;

        private static FieldInfo[] Regs(string prefix)
        {
            FieldInfo[] fields = typeof(Modbus).GetFields();
            // The trailing underscore stops prefix 1 from also matching fields 10 to 19. GetFields
            // returns only public fields, and First throws when a number has no field, which fails
            // the type's static initialization.
            return Enumerable.Range(1, RegCount).Select(i => fields.First(f => f.Name.StartsWith(prefix + i + "_"))).ToArray();
        }

        /// <summary>
        /// 使用已打开的串口，重新开始连接
        /// </summary>
        public static void MBInit(SerialPort port)
        {
            lock (RevBuf)
            {
                ComPort = port;
                RevBuf.Clear();
                IsConnected = RevOk = false;
            }
        }

        /// <summary>
        /// 排队一条命令：从 addr 起到最后一个寄存器，func 16 写入，否则读取
        /// </summary>
        public static void MBAddCmd(ushort addr, byte func)
        {
            // There is no range check. addr must lie in 39990..40036, because MBRefresh derives
            // the register count from it; for example, 40000 gives offset 10 and 37 registers.
            CmdList.Add(new ushort[] { addr, func });
        }

        public static void MBClearCmd()
        {
            CmdList.Clear();
        }

        /// <summary>
        /// Modbus CRC-16 with start value 0xFFFF and reflected polynomial 0xA001. It covers only
        /// the first length bytes, so a received frame can be checked without its own two CRC
        /// bytes; the standard check string "123456789" gives 0x4B37.
        /// </summary>
        public static ushort CRC16(IList<byte> data, int length)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }

        /// <summary>
        /// 每秒调用一次：先处理收到的应答，再发送下一帧（排队的写命令，否则读取全部寄存器）
        /// </summary>
        public static short MBRefresh()
        {
            if (ComPort == null || !ComPort.IsOpen) return (short)MBStatus.UnConnect;
            // Mono never raises DataReceived, so waiting bytes are taken in here as well.
            MBDataReceive();
            MBStatus status = MBStatus.StartConnect;
            // A valid reply from this call or an earlier one becomes Connect or ConnectIsOk;
            // StartConnect means no valid reply has arrived since the last report.
            if (RevOk)
            {
                RevOk = false;
                status = IsConnected ? MBStatus.ConnectIsOk : MBStatus.Connect;
                if (!IsConnected) NeedChangeToConnect = 1;
                IsConnected = true;
            }
            // The reset write is appended behind any commands already queued, so it is sent when
            // its turn comes.
            if (IsNeedFactoryReset)
            {
                IsNeedFactoryReset = false;
                Set3_39992 = 1;
                MBAddCmd(StartAddr, 16);
            }
            ushort[] cmd = CmdList.Count > 0 ? CmdList[0] : new ushort[] { StartAddr, 3 };
            if (CmdList.Count > 0) CmdList.RemoveAt(0);
            // Every frame runs from offset first to the end of the block: the default read gives
            // first 0 and count 47, and a write from 40000 gives first 10 and count 37.
            int first = cmd[0] - StartAddr, count = RegCount - first;
            // The register count's high byte is always 0, because count never exceeds 47.
            List<byte> frame = new List<byte> { (byte)gNode, (byte)cmd[1], (byte)(cmd[0] >> 8), (byte)cmd[0], 0, (byte)count };
            if (cmd[1] == 16)
            {
                // Function 16 adds a byte count of two per register (74 for 37 registers),
                // followed by the Set values with the high byte first.
                frame.Add((byte)(count * 2));
                for (int i = first; i < RegCount; i++)
                {
                    ushort value = (ushort)SetRegs[i].GetValue(null);
                    frame.Add((byte)(value >> 8));
                    frame.Add((byte)value);
                }
                // NextWrite is reported only when a write goes out and no reply was processed
                // during this call.
                if (status == MBStatus.StartConnect) status = MBStatus.NextWrite;
            }
            ushort crc = CRC16(frame, frame.Count);
            // Modbus RTU sends the CRC low byte first, the opposite of the register values.
            frame.Add((byte)crc);
            frame.Add((byte)(crc >> 8));
            // Leftover bytes from an earlier exchange are discarded here, and the function code
            // and offset are recorded so the next reply is sized and placed for this frame.
            lock (RevBuf)
            {
                RevBuf.Clear();
                SentFunc = (byte)cmd[1];
                SentFirst = first;
            }
            try
            {
                ComPort.Write(frame.ToArray(), 0, frame.Count);
                SendFrameCount++;
            }
            catch
            {
                // A failed write counts as a frame with no reply; the caller reconnects.
            }
            return (short)status;
        }

        /// <summary>
        /// 读取串口中等待的字节，校验节点、功能码和 CRC 后填入读取映像
        /// </summary>
        public static void MBDataReceive()
        {
            lock (RevBuf)
            {
                try
                {
                    // Read may return fewer bytes than requested, and Take keeps only those it
                    // returned. Any exception, including one from a null or closed port, ends the
                    // call with the buffer unchanged.
                    byte[] buf = new byte[ComPort.BytesToRead];
                    if (buf.Length == 0) return;
                    RevBuf.AddRange(buf.Take(ComPort.Read(buf, 0, buf.Length)));
                }
                catch
                {
                    return;
                }
                // Five bytes are the minimum needed to read the node, function code and byte
                // count.
                if (RevBuf.Count < 5) return;
                // A reply from another node or with another function code, such as a Modbus
                // exception reply, empties the buffer.
                if (RevBuf[0] != gNode || RevBuf[1] != SentFunc)
                {
                    RevBuf.Clear();
                    return;
                }
                // A write reply is a fixed 8 bytes. A read reply is header plus data plus CRC, so
                // 47 registers give 94 + 5 = 99 bytes.
                int length = SentFunc == 16 ? 8 : RevBuf[2] + 5;
                // A short frame waits for the rest; what never arrives is dropped at the next send.
                if (RevBuf.Count < length) return;
                ushort crc = CRC16(RevBuf, length - 2);
                if (RevBuf[length - 2] == (byte)crc && RevBuf[length - 1] == (byte)(crc >> 8))
                {
                    // Each register value is rebuilt with the high byte first. The SentFirst + i
                    // bound stops at the end of the block, even if the byte count claims more
                    // data.
                    if (SentFunc != 16)
                        for (int i = 0; i < RevBuf[2] / 2 && SentFirst + i < RegCount; i++)
                            GetRegs[SentFirst + i].SetValue(null, (ushort)(RevBuf[3 + 2 * i] << 8 | RevBuf[4 + 2 * i]));
                    RevFrameCount++;
                    RevOk = true;
                }
                // The buffer is cleared whether or not the CRC matched, and any bytes beyond
                // length are dropped with it.
                RevBuf.Clear();
            }
        }
    }
}
