/*
 * Installs, uninstalls, queries, starts and stops one Windows service whose executable sits in the
 * application's base directory. Installation goes through AssemblyInstaller on that executable;
 * the other operations look the service up by its fixed name through ServiceController. Most
 * methods turn exceptions into a false return, so callers see only success or failure. The status
 * checks test ServiceExists first because reading Status of an unknown service throws.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.ServiceProcess;

namespace AlbeTo
{
    public class ServiceHelper
    {
        static string ServicePath = AppDomain.CurrentDomain.BaseDirectory + "\\EltaRexService.exe";
        private const string ServiceName = "EltaRexService";

        /// <summary>
        /// 安装Window服务
        /// </summary>
        public static bool InstallService()
        {
            try
            {
                using (AssemblyInstaller installer = new AssemblyInstaller())
                {
                    installer.UseNewContext = true;
                    installer.Path = ServicePath;
                    // Install and Commit share this state dictionary, so Commit can finish what
                    // Install recorded.
                    IDictionary savedState = new Hashtable();
                    installer.Install(savedState);
                    installer.Commit(savedState);
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 卸载服务
        /// </summary>
        public static bool UninstallService()
        {
            try
            {
                using (AssemblyInstaller installer = new AssemblyInstaller())
                {
                    installer.UseNewContext = true;
                    installer.Path = ServicePath;
                    // Uninstall is given no saved state from the install.
                    installer.Uninstall(null);
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 判断服务是否存在
        /// </summary>
        public static bool ServiceExists()
        {
            ServiceController[] services = ServiceController.GetServices();
            foreach (ServiceController s in services)
            {
                if (s.ServiceName.ToLower() == ServiceName.ToLower())
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 判断服务是否已运行
        /// </summary>
        public static bool IsServiceRunning()
        {
            if (!ServiceExists()) return false;
            // Any pending state, such as StartPending, counts as not running.
            if (GetServiceState() == ServiceControllerStatus.Running)
                return true;
            else
                return false;
        }

        public static bool IsServiceStopped()
        {
            if (!ServiceExists()) return false;
            // Pending states count as not stopped, so this check and IsServiceRunning can both be
            // false at once.
            if (GetServiceState() == ServiceControllerStatus.Stopped)
                return true;
            else
                return false;
        }

        public static bool StopService()
        {
            try
            {
                using (ServiceController sc = new ServiceController(ServiceName))
                {
                    // Stop is requested only from Running; in any other state nothing is done and
                    // true is still returned. Stop does not wait, so the service may still be
                    // stopping when this returns.
                    if (sc.Status == ServiceControllerStatus.Running)
                    {
                        sc.Stop();
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public static bool StartService()
        {
            try
            {
                using (ServiceController sc = new ServiceController(ServiceName))
                {
                    // Start is requested only from Stopped, otherwise true is returned without
                    // action; a service that does not exist makes Status throw, giving false.
                    if (sc.Status == ServiceControllerStatus.Stopped)
                    {
                        sc.Start();
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        private static ServiceControllerStatus GetServiceState()
        {
            // Both callers check ServiceExists first; a service removed in between makes Status
            // throw here.
            using (ServiceController sc = new ServiceController(ServiceName))
            {
                return sc.Status;
            }
        }
    }
}
