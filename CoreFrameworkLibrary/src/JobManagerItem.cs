using System;

namespace CoreFrameworkLibrary
{
    using System.Threading;
    using CoreFrameworkLibrary.Interfaces;

    /// <summary>
    /// Wraps one job and the dedicated thread that runs it; the thread starts as soon as the item
    /// is constructed, and the shared reset event is how the job is paused and resumed.
    /// </summary>
    public sealed class JobManagerItem: CoreClass, IJobManagerItem
    {
        public IJob Job { get { return _job; } }
        private ManualResetEvent F_ResetEvent;
       
        private IJob _job;
        private Thread JobExecuter;


        public bool KillJob()
        {
            if (JobExecuter != null)
            {
                // The event is set before aborting so a job waiting on it is released rather than
                // left blocked while the abort is raised.
                F_ResetEvent.Set();
                JobExecuter.Abort();
            }

            return true;
        }

        public void StartJob()
        {
            // The constructor has already started the thread, and a thread cannot be started
            // twice, so only a thread that is still unstarted is started here.
            if (!IsAutoJob && JobExecuter != null && JobExecuter.ThreadState == ThreadState.Unstarted)
            {
                JobExecuter.Start(this);
            }
        }

        public void EndJob()
        {
            if (!IsAutoJob && JobExecuter != null)
            {
                F_ResetEvent.Set();
                JobExecuter.Abort();
            }
        }

        public void PauseJob()
        {
            if (JobExecuter != null)
            {
                // Reset makes the job block the next time it waits on the event; a job that never
                // waits on it keeps running.
                F_ResetEvent.Reset();
            }
        }

        public void ResumeJob()
        {
            if (JobExecuter != null)
            {
                F_ResetEvent.Set();
            }
        }

        public bool IsAutoJob { get; set; }

        public JobManagerItem(IJobsManager Owner, IJob Job, IJobManagerObserver Observer = null)
            :base(Owner,null)
        {
            F_ResetEvent = new ManualResetEvent(false);

            // Execute the job on a separate thread.
            ParameterizedThreadStart F_ThreadStart = null;
           
            if (Job == null)
                throw new NullReferenceException("Job Manager Item  or Job is not assigned");

            // Pass the observer to the job
            IJobParamSetter JobParamSetter = Job as IJobParamSetter;
            // The job must implement IJobParamSetter; otherwise the cast yields null and this call
            // throws.
            JobParamSetter.SetJobObserver(Observer);

            // thread to execute the job. Pass the init data to job executer
            F_ThreadStart = delegate(Object param)
            {
                //Notify the output wrapper that a new job is created
                if (Observer != null) Observer.NotifyJobCreation(Job);

                int retCode = 0;
                try
                {    // this is where the actual work get started for the added job
                    Job.ExecuteJob(out retCode);
                    Job.ErrorCode = retCode;
                    Job.Active = false;
                }

                catch (Exception jobex)
                {
                    // if there is an exception while executing the job, we log the error, set it to inactive and proceed. It is the responsibility of the operator to look into the logs and manually set the job to running later.
                    Job.ErrorCode = retCode;
                    // ErrorCode only holds whatever ExecuteJob had written to retCode before
                    // throwing, which is 0 if nothing was written.
                    Logger.WriteLog("Error executing the Job: " + jobex.Message, LogType.General);
                }
                finally
                {
                    // Active is cleared on every path, whether the job finished or threw.
                    Job.Active = false;
                }

                // Notify the job manager that the job is completed.
                if (Observer != null) Observer.NotifyJobCompletion(Job);
            };

            JobExecuter = new Thread(F_ThreadStart);
            _job = Job;

            // The event and the thread are handed to the job before the thread starts, so the job
            // can reach both from its first statement.
            JobParamSetter.SetResetEvent(F_ResetEvent);
            JobParamSetter.SetJobThread(JobExecuter);

            // The event starts unset, so a job that waits on it stays blocked until ResumeJob is
            // called.
            JobExecuter.Start(this);
        }

        ~JobManagerItem()
        {
            _job = null;
        }
    }

}
