/*
 * Each core object has an owner and a logger and can be told of an added child; loggers take text,
 * optional arguments and a LogType, and file loggers add a file name and observable strings.
 */
using System;

namespace CoreFrameworkLibrary.Interfaces
{
    public enum LogType
    {
        General,
        Info,
        Exception
    }

    public interface ICoreClass
    {
        ICoreClass Owner { get; }
        ILogger Logger { get; }
        void NotifyAddition(ICoreClass Child);
    }

    public interface ILogger : ICoreClass
    {
        void WriteLog(string Text, LogType Type = LogType.General);
        void WriteLog(string Text, object[] Arguments, LogType Type = LogType.General);
    }

    public interface IFileLogger : ILogger, IObservable<string>
    {
        string FileName { get; }
    }
}
