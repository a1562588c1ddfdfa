/*
 * Wraps one static log4net logger behind static methods that forward formatted messages, or
 * message and exception pairs, at the info, warn, error and fatal levels. The static constructor
 * runs before any of these methods is first called, so configuration is in place before anything
 * is logged.
 */
using System;
using System.IO;
using log4net;
using log4net.Config;

namespace LogsLibrary
{
    /// <summary>
    /// 日志帮助类，首次使用时从程序目录下的log4net.config加载配置
    /// </summary>
    public class Log4netHelper
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Log4netHelper));

        static Log4netHelper()
        {
            // Field initializers run before this body, which is why log can already supply its
            // repository here.
            XmlConfigurator.Configure(log.Logger.Repository, new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log4net.config")));
        }

        public static void InfoFormat(string format, params object[] args)
        {
            log.InfoFormat(format, args);
        }

        public static void WarnFormat(string format, params object[] args)
        {
            log.WarnFormat(format, args);
        }

        public static void ErrorFormat(string format, params object[] args)
        {
            log.ErrorFormat(format, args);
        }

        public static void FatalFormat(string format, params object[] args)
        {
            log.FatalFormat(format, args);
        }

        public static void Info(string message, Exception exception)
        {
            log.Info(message, exception);
        }

        public static void Error(string message, Exception exception)
        {
            log.Error(message, exception);
        }
    }
}
