/*
 * Writes timestamped lines to a text file and passes each logged text, without the timestamp, to
 * subscribed IObserver<string> observers. The constructor creates the file, replacing any file of
 * that name, and logs its own creation. One static lock, shared by every FileLogger, orders
 * writes, notifications, Subscribe and the removal done when a subscription handle is disposed.
 */
using System;
using System.Collections.Generic;
using CoreFrameworkLibrary.Interfaces;
using System.IO;
namespace CoreFrameworkLibrary
{
    public class FileLogger : CoreClass, IFileLogger
    {

        StreamWriter swriter;
        string _filename;

        List<IObserver<string>> f_Observers;


        private class UnSubscriber : IDisposable
        {
            private List<IObserver<string>> f_Observers;
            private IObserver<string> observer;
            public UnSubscriber(List<IObserver<string>> f_Observers,IObserver<string> observer)
            {
                this.f_Observers = f_Observers;
                this.observer = observer;
            }

            public void Dispose()
            {
                // Under the log's lock, so a line being told to the observers is not disturbed.
                lock (lockthis)
                    if (f_Observers != null && f_Observers.Contains(observer))
                        f_Observers.Remove(observer);
            }
        }
        /// <summary>
        /// Static, so two loggers on different files still wait for each other.
        /// </summary>
        private static Object lockthis = new Object();
        

        public void WriteLog(string Text, LogType Type = LogType.General)
        {
            lock (lockthis)
            {
                // Gives lines such as "14:05:09 : Started"; the date is not written.
                swriter.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " : " + Text);
                NotifyObservers(Text);
            }

        }
        public void WriteLog(string Text, object[] Arguments, LogType Type = LogType.General)
        {
            WriteLog(String.Format(Text, Arguments), Type);
        }

        public string FileName
        {
            get
            {
                return _filename;
            }
        }
        public FileLogger(ICoreClass Owner, string FileName)
            : base(Owner)
        {
            this._filename = FileName;

            // swriter must be set before WriteLog below, which writes through it.
            swriter = File.CreateText(FileName);

            // Flushing after every write keeps the file current if the process stops.
            swriter.AutoFlush = true;
            WriteLog("Created Log file " + FileName);
        }
        private void NotifyObservers(string LogText)
        {
            if (f_Observers != null)
                for (int i = 0; i < f_Observers.Count; i++)
                {
                    // Called with the lock held, so observers see lines in the order they were
                    // written.
                    this.f_Observers[i].OnNext(LogText);
                }

        }

        public IDisposable Subscribe(IObserver<string> observer)
        {
            lock (lockthis)
            {
                if (f_Observers == null)
                    f_Observers = new List<IObserver<string>>();
                f_Observers.Add(observer);
                return new UnSubscriber(f_Observers, observer);
            }
        }

    }
}
