using System;
using System.Runtime.InteropServices;
using System.Management;

namespace GarveLix
{
    class SetSysEnvironmentVariable
    {
        [DllImport("Kernel32.DLL ", EntryPoint = "SetEnvironmentVariable", SetLastError = true)]
        public static extern bool SetEnvironmentVariable(String lpName, String lpValue);

        public static void SetPath(string pathValue)
        {
            string PathOld = SysEnvironment.GetSysEnvironmentByName("PATH"); //获取原环境变量
            string[] usedPath = PathOld.Split(';');
            bool existPath = false;
            foreach (string strItem in usedPath)
            {
                // The match is exact and case-sensitive, so "C:\Tools" and "C:\Tools\" count as
                // different entries.
                if (strItem == pathValue)
                    existPath = true;
            }
            if (existPath == false)
            {
                // One separator goes before pathValue, whether or not PathOld ends with ";".
                // This changes only the current process's environment.
                SetEnvironmentVariable("PATH", PathOld.TrimEnd(';') + ";" + pathValue + ";"); //添加新的环境变量
            }

        }

    }
}
