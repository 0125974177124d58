using System;
using System.Collections.Generic;
using System.Linq;

namespace CoreFrameworkLibrary
{
    using CoreFrameworkLibrary.Interfaces;

    public class JobsManager : CoreClass, IJobsManager
    {

        /// <summary>
        /// Stores the list of items in a dictionary with job id  as the key.
        /// </summary>
        Dictionary<UInt64, IJobManagerItem> items;


        /// <summary>
        /// Indexer for IJOb
        /// </summary>
        public IJobManagerItem this[UInt32 index]
        {
            // The position follows the dictionary's enumeration order rather than key order, and
            // an index past the count throws.
            get
            {
                // To get the collection of valued in a particla order (sorted with keys), convert it to a array.
                IJobManagerItem[] values = items.Values.ToArray();

                return values[index];
            }
        }


        public IJobManagerItem AddJob(IJob Job, IJobManagerObserver Observer = null)
        {
            IJobManagerItem Item = new JobManagerItem(this, Job, Observer);
            // A thread id can be given again once its thread has ended, so a finished job under the
            // same id gives way to the new one.
            items[Item.Job.JobId] = Item;

            return Item;
        }

        public IJobManagerItem AddJob(IJob Job, bool IsAutoJob = false,  IJobManagerObserver Observer = null)
        {
            IJobManagerItem Item = AddJob(Job, Observer);
            Item.IsAutoJob = IsAutoJob;


            return Item;
        }

        public IJobManagerItem FindJob(UInt64 Id)
        {
            // An unknown id throws KeyNotFoundException instead of returning null.
            return items[Id];
        }

        public JobsManager( ICoreClass Owner)
        :base(Owner, null)
        {
            items = new Dictionary<ulong, IJobManagerItem>();
        }
    }
}
