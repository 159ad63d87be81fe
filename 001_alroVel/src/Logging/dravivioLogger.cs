using System;
using System.IO;
using System.Reflection;
using log4net;

namespace alroVel
{
    /// <summary>
    /// Hands out log4net loggers named after the calling class. The configuration is read once
    /// from ConfigFileName when that file exists.
    /// </summary>
    public static class dravivioLogger
    {
        private static readonly object initLock = new object();
        private static bool configured;

        /// <summary>Log configuration file, beside the program.</summary>
        public static string ConfigFileName { get; set; } =
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log4net.config");

        private static string logDir =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "alroVel", "Logs");

        /// <summary>
        /// Folder the file appenders write to (property LogDir of the configuration); setting it
        /// after loggers were made reads the configuration again.
        /// </summary>
        public static string LogDir
        {
            get { return logDir; }
            set
            {
                lock (initLock)
                {
                    logDir = value;
                    if (!configured) return;
                    configured = false;
                }
                Configure();
            }
        }

        private static void Configure()
        {
            lock (initLock)
            {
                if (configured) return;
                configured = true;
                GlobalContext.Properties["LogDir"] = LogDir;
                if (File.Exists(ConfigFileName))
                    log4net.Config.XmlConfigurator.Configure(new FileInfo(ConfigFileName));
            }
        }

        public static ILog GetLogger(Type type)
        {
            Configure();
            return LogManager.GetLogger(type.Assembly, type.FullName ?? type.Name);
        }

        public static ILog GetLogger(MethodBase method)
        {
            return GetLogger(method.DeclaringType);
        }

        public static ILog GetLogger(object obj)
        {
            return GetLogger(obj.GetType());
        }
    }
}
