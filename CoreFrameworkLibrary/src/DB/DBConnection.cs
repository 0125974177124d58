/*
 * Abstract base for a database connection built from DBConnectionParams; activity, the command
 * factory and the underlying ADO.NET DbConnection are left to each subclass.
 */
using System.Data.Common;

namespace CoreFrameworkLibrary.DB
{
    public abstract class DBConnection : CoreClass
    {
        DBConnectionParams Params;
        public DBConnection(DBConnectionParams Params) : base()
        {
            this.Params = Params;
        }
        /// <summary>
        /// Reading or setting Active only forwards to GetActive and SetActive, so opening and
        /// closing happen in the subclass.
        /// </summary>
        public bool Active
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
        protected abstract bool GetActive();
        protected abstract void SetActive(bool value);
        public abstract RDBMSType DBConnectionType
        {
            get;
        }

        public abstract DBCommandWrapper CreateCommandWrapper();

        public abstract DbConnection GetConnectionObject();
    }

}
