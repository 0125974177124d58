/*
 * Builds the application's base, log and config folder paths, creating the dated log folder and
 * the per-assembly config folder on demand. IncludeTrailingPathDelimeter makes each returned
 * folder end in the directory separator, so a file name can be appended directly.
 */
using System;
using System.IO;
using System.Reflection;

namespace CoreFrameworkLibrary
{
    public static class FrameworkUtils
    {
        /// <summary>
        /// Appends the platform separator only when it is missing: "C:\app" becomes "C:\app\",
        /// while "C:\app\" is returned as is.
        /// </summary>
        public static string IncludeTrailingPathDelimeter(string TargetPath)
        {
            if (TargetPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                return TargetPath;
            else
                return TargetPath + Path.DirectorySeparatorChar;
        }


        static string _logpath = "";
        public static string ApplicationPath
        {
            get
            {
                return IncludeTrailingPathDelimeter(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));
            }
        }
        public static string ApplicationLogPath
        {
            get
            {
                // With no path set, the dated folder is rebuilt and checked on every read rather
                // than stored, so it follows the date past midnight. A non-empty path that has
                // been set is returned unchanged and is not created.
                if (_logpath.Length == 0)
                {
                    string _path = Path.Combine(IncludeTrailingPathDelimeter(ApplicationPath) + "Log", Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location), IncludeTrailingPathDelimeter(DateTime.Today.ToString("ddMMyyyy")));
                    if (!Directory.Exists(_path))
                    {
                        Directory.CreateDirectory(_path);
                    }
                    return _path;
                }
                else
                {
                    return _logpath;
                }
            }
            set
            {
                _logpath = value;
            }
        }

        public static string ApplicationConfigPath
        {
            get
            {
                // GetCallingAssembly names the assembly whose code read this property, and
                // Split(',')[0] keeps its simple name from a full name such as "Name, Version=...,
                // Culture=...".
                string _path = Path.Combine(IncludeTrailingPathDelimeter(ApplicationPath) + "Config", IncludeTrailingPathDelimeter(Assembly.GetCallingAssembly().FullName.Split(',')[0]));
                if (!Directory.Exists(_path))
                {
                    Directory.CreateDirectory(_path);
                }
                return _path;
            }
        }
    }
}
