/*
 * Base class that keeps an optional owner and logger, reports itself to the owner, then runs the
 * NotifyLoad hook during construction.
 */
using CoreFrameworkLibrary.Interfaces;

namespace CoreFrameworkLibrary
{
    public class CoreClass:ICoreClass
    {
        private ICoreClass _Owner;
        private ILogger _logger;

        public CoreClass(ICoreClass Owner=null,ILogger Logger=null)
        {
            _Owner = Owner;
            _logger = Logger;
            if (Owner != null)
            {
                Owner.NotifyAddition(this);
            }
            // A derived NotifyLoad override runs here, before the derived constructor body, so it
            // cannot see fields that body sets.
            NotifyLoad();


        }
        public virtual void NotifyUnload()
        {
        }
        public virtual void NotifyLoad()
        {
        }
        public ICoreClass Owner
        {
            get
            {
                return _Owner;
            }
        }
        public void NotifyAddition(ICoreClass Child)
        {
        }
        public ILogger Logger
        {
            get
            {
                // No logger passed means the shared CoreFramework.DefaultLogger.
                if (_logger == null)
                    return CoreFramework.DefaultLogger;
                else return _logger;
            }
        }
        public virtual void FinalizeInstance()
        {
        }

    }


}
