// Stand-in for TwinCAT.Ads, the Beckhoff ADS client library (the PLC is a device and is not
// rebuilt). Only the members BeckhoffADS calls: it keeps the variable handles it hands out and
// prints each symbol and value written to stdout, so the ADS push can be watched.
using System;
using System.Collections.Generic;
using System.Linq;

namespace TwinCAT.Ads
{
    public class AmsNetId
    {
        public readonly byte[] Bytes;

        /// <summary>Six dot-separated numbers 0-255, e.g. "127.0.0.1.1.1"; FormatException otherwise.</summary>
        public AmsNetId(string netId)
        {
            Bytes = netId.Split('.').Select(byte.Parse).ToArray();
            if (Bytes.Length != 6) throw new FormatException("AmsNetId needs 6 parts: " + netId);
        }

        public override string ToString() => string.Join(".", Bytes);
    }

    public class TcAdsClient : IDisposable
    {
        private readonly Dictionary<int, string> handles = new Dictionary<int, string>();
        private AmsNetId target;
        private int port, nextHandle;

        public void Connect(AmsNetId netId, int srvPort)
        {
            target = netId;
            port = srvPort;
        }

        public int CreateVariableHandle(string variableName)
        {
            if (target == null) throw new InvalidOperationException("Not connected");
            handles[++nextHandle] = variableName;
            return nextHandle;
        }

        public void WriteAny(int variableHandle, object value)
        {
            if (!handles.TryGetValue(variableHandle, out string name)) throw new ArgumentException("Unknown handle " + variableHandle);
            Console.WriteLine("ADS " + target + ":" + port + " " + name + " = " + value);
        }

        public void DeleteVariableHandle(int variableHandle)
        {
            if (!handles.Remove(variableHandle)) throw new ArgumentException("Unknown handle " + variableHandle);
        }

        public void Dispose()
        {
            handles.Clear();
            target = null;
        }
    }
}
