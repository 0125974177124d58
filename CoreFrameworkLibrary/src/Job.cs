using System;
using System.Linq;
using System.Threading;
using CoreFrameworkLibrary.Interfaces;
namespace CoreFrameworkLibrary
{
    /// <summary>
    /// Exposes all the methods and properties exposed by an abstract Job
    /// </summary>
    public abstract class Job : CoreClass, IJob,IJobParamSetter
    {
        Thread F_JobThread;
        IJobManagerObserver F_Observer;//acess by class that hooks itself onto this job to load stat and results
        ManualResetEvent F_ResetEvent;
        /// <summary>
        /// The setters are explicit interface members, so only code holding the job as
        /// IJobParamSetter can assign the thread, event and observer.
        /// </summary>
        void IJobParamSetter.SetJobThread(Thread JobThread)
        {
            this.F_JobThread = JobThread;
        }
        void IJobParamSetter.SetResetEvent(ManualResetEvent Event)
        {
            this.F_ResetEvent = Event;
            
        }
        void IJobParamSetter.SetJobObserver(IJobManagerObserver Observer)
        {
            this.F_Observer = Observer;
        }
        /// <summary>
        /// Abstract method that needs to be implemented by each Job
        /// </summary>
        /// <param name="ErrorCode"></param>
        public abstract void ExecuteJob(out int ErrorCode);

        /// <summary>
        /// Abstract method that will return a description of the Job
        /// </summary>
        public abstract String Description
        {
            get;
        }
        tyBoolean f_active;
        protected virtual tyBoolean GetActive()
        {
            return f_active;
        }
        /// <summary>
        /// Hides method from user must be called through Active setter
        /// </summary>
        /// <param name="value"></param>
        protected virtual void SetActive(tyBoolean value)
        {
            f_active = value;
        }
        /// <summary>
        /// Returns the Job ID as ulong value which is the jobs Thread ID.
        /// </summary>
        public UInt64 JobId
        {
            get
            {
                // Throws NullReferenceException until a thread has been set through SetJobThread.
                return (UInt64)F_JobThread.ManagedThreadId;
            }
        }

        /// <summary>
        /// Sets or returns the activation state of the Job through the 
        /// SetActive and GetActive methods.
        /// </summary>
        public Boolean Active
        {
            get
            {
                return GetActive();
            }
            set
            {
                SetActive(value);
            }
        }
        int f_ErrorCode;
        public int ErrorCode
        {
            get => f_ErrorCode;
            set => f_ErrorCode =value;
        }
        /// <summary>
        /// Waits for the Job to complete
        /// </summary>
        public Boolean WaitOnJob(int Timeout=Int32.MaxValue)
        {
            if (F_JobThread != null)
            {
                return F_JobThread.Join(Timeout);
                
            }
            else return false;
        }

        /// <summary>
        /// Runs from the CoreClass constructor, before any subclass constructor body, so every job
        /// starts active with no thread and no observer.
        /// </summary>
        public override void NotifyLoad()
        {
            base.NotifyLoad();

            // This goes through the virtual SetActive, so a subclass override runs before that
            // subclass's own constructor body.
            this.Active = true;//activate the job
            this.F_JobThread = null;
            this.F_Observer = null;
        }

        public ManualResetEvent ResetEvent
        {
            get
            {
                return F_ResetEvent;
            }
        }

        /// <summary>
        /// The finalizer only drops references. It neither joins the thread nor closes the reset
        /// event.
        /// </summary>
        ~Job()
        {
            this.F_JobThread = null;
            this.F_Observer = null;

        }
    }
}
