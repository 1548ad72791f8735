/*
 * Reads an environment variable from the machine-wide scope, not from the process or the user.
 */
using System;

namespace GarveLix
{
    /// <summary>
    /// 系统环境变量
    /// </summary>
    public static class SysEnvironment
    {
        /// <summary>
        /// 获取系统（全机）环境变量的值
        /// </summary>
        public static string GetSysEnvironmentByName(string name)
        {
            // Returns null when the variable is not set at machine level.
            return Environment.GetEnvironmentVariable(name, EnvironmentVariableTarget.Machine);
        }
    }
}
