/*
 * Wraps Windows service management. Services are looked up by name through ServiceController.
 * Installation and removal run the installers inside the given executable through
 * AssemblyInstaller, and start or stop requests act only from the matching settled state.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.Linq;
using System.ServiceProcess;

namespace GarveLix
{
    /// <summary>
    /// Windows 服务的安装、卸载、启动和停止
    /// </summary>
    public static class WinService
    {
        /// <summary>
        /// 判断服务是否存在
        /// </summary>
        public static bool IsServiceExisted(string serviceName)
        {
            // Compares service names only, ignoring case; display names are not checked.
            return ServiceController.GetServices().Any(s => s.ServiceName.Equals(serviceName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// 安装服务（服务程序内的安装器）
        /// </summary>
        public static void InstallService(string serviceFilePath)
        {
            using (AssemblyInstaller installer = new AssemblyInstaller())
            {
                installer.UseNewContext = true;
                installer.Path = serviceFilePath;
                // Commit receives the state that Install filled in; if Install throws, the
                // exception propagates and Commit is never reached.
                IDictionary savedState = new Hashtable();
                installer.Install(savedState);
                installer.Commit(savedState);
            }
        }

        /// <summary>
        /// 卸载服务
        /// </summary>
        public static void UninstallService(string serviceFilePath)
        {
            using (AssemblyInstaller installer = new AssemblyInstaller())
            {
                installer.UseNewContext = true;
                installer.Path = serviceFilePath;
                installer.Uninstall(null);
            }
        }

        /// <summary>
        /// 启动服务
        /// </summary>
        public static void ServiceStart(string serviceName)
        {
            using (ServiceController control = new ServiceController(serviceName))
            {
                // A service in any other state, such as StartPending or Paused, is left alone, and
                // the call returns without waiting for it to reach Running.
                if (control.Status == ServiceControllerStatus.Stopped) control.Start();
            }
        }

        /// <summary>
        /// 停止服务
        /// </summary>
        public static void ServiceStop(string serviceName)
        {
            using (ServiceController control = new ServiceController(serviceName))
            {
                // Stop is requested only when the service is Running, and the call does not wait
                // for the service to stop.
                if (control.Status == ServiceControllerStatus.Running) control.Stop();
            }
        }
    }
}
