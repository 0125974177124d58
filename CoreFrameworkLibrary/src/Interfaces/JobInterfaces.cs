/*
 * Contracts for jobs run on threads under a jobs manager. A job reports an id, an error code and a
 * ManualResetEvent to wait on, and IJobParamSetter is how a thread, an event and an observer are
 * given to it. The observer hears of each job's creation and completion, and manager items start,
 * pause, resume, end or kill one job.
 */
using System;
using System.Threading;

namespace CoreFrameworkLibrary.Interfaces
{
    public interface IJob : ICoreClass
    {
        void ExecuteJob(out int ErrorCode);
        string Description { get; }
        bool Active { get; set; }
        int ErrorCode { get; set; }
        UInt64 JobId { get; }
        ManualResetEvent ResetEvent { get; }
        /// <summary>
        /// The default timeout of Int32.MaxValue milliseconds is about 24.9 days.
        /// </summary>
        bool WaitOnJob(int Timeout = Int32.MaxValue);
    }

    public interface IJobParamSetter
    {
        void SetJobThread(Thread JobThread);
        void SetResetEvent(ManualResetEvent Event);
        void SetJobObserver(IJobManagerObserver Observer);
    }

    public interface IJobManagerObserver
    {
        void NotifyJobCreation(IJob Job);
        void NotifyJobCompletion(IJob Job);
    }

    public interface IJobManagerItem : ICoreClass
    {
        IJob Job { get; }
        bool IsAutoJob { get; set; }
        bool KillJob();
        void StartJob();
        void EndJob();
        void PauseJob();
        void ResumeJob();
    }

    public interface IJobsManager : ICoreClass
    {
        IJobManagerItem this[UInt32 index] { get; }
        IJobManagerItem AddJob(IJob Job, IJobManagerObserver Observer = null);
        IJobManagerItem AddJob(IJob Job, bool IsAutoJob = false, IJobManagerObserver Observer = null);
        IJobManagerItem FindJob(UInt64 Id);
    }
}
