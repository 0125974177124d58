/*
 * Extension methods that send event messages and exception details to the framework's default
 * logger, all at the Info level.
 */
using System;
using CoreFrameworkLibrary;
using CoreFrameworkLibrary.Interfaces;

namespace ClientChat.Core
{
    public static class CommonFunctions
    {
        public static void WriteMessage(this string Message)
        {
            CoreFramework.DefaultLogger.Logger.WriteLog("EventLog :- " + Message, LogType.Info);
        }
        /// <summary>
        /// A call that passes only an exception and a method name binds to this overload, because
        /// the other one would need its default message filled in.
        /// </summary>
        public static void WriteLog(this Exception ex,string methodName="")
        {
            CoreFramework.DefaultLogger.Logger.WriteLog(string.Format("Method : {0}\nError : {1}\nDescription : {2}", methodName, ex.Message, ex.StackTrace), LogType.Info);
        }
        /// <summary>
        /// Same as the overload above, with a caller message placed first in the log text.
        /// </summary>
        public static void WriteLog(this Exception ex, string methodName = "", string msg="")
        {
            CoreFramework.DefaultLogger.Logger.WriteLog(string.Format("Message : {3}\nMethod : {0}\nError : {1}\nDescription : {2}", methodName, ex.Message, ex.StackTrace, msg), LogType.Info);
        }
    }
}
