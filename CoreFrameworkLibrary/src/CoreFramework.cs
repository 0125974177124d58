/*
 * Holds one logger for the whole process. The first read of DefaultLogger, taken under a lock,
 * creates a FileLogger writing to ApplicationLogPath plus the local time as ddMMyyyy-HHmmss and
 * .txt, and later reads return that same logger.
 */
using System;
using CoreFrameworkLibrary.Interfaces;

namespace CoreFrameworkLibrary
{
    public static class CoreFramework
    {
        private static object syncobj = new object();
        private static ILogger _logger;

        public static ILogger DefaultLogger
        {
            get
            {
                lock(syncobj)
                {
                    if (_logger == null)
                    {
                        _logger = new FileLogger(null, FrameworkUtils.ApplicationLogPath + DateTime.Now.ToString("ddMMyyyy-HHmmss") + ".txt");
                    }
                    return _logger;
                }
            }
            set
            {
                _logger = value;
            }
        }

    }
}
