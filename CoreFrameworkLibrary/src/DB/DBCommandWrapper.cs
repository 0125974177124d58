/*
 * Wraps a provider command created from a DBConnection and passes most members straight through to
 * it. It adds three things on top. SQL text can be collected in pieces and applied on Prepare.
 * Only one reader is kept open at a time. StoredProcInfo subclasses can set a stored procedure's
 * name and parameters in one call. A StoredProcInfo keeps a back reference to the wrapper so it
 * can later read Oracle ref cursor output parameters by name.
 */
namespace CoreFrameworkLibrary.DB
{
    using System;
    using System.Text;
    using System.Data;
    using Oracle.DataAccess.Types;
    using System.Data.Common;

    public class DBCommandWrapper : DbCommand
    {        
        /// <summary>
        /// Every member of the wrapper forwards to this provider command, so parameters, connection
        /// and transaction are the provider's own objects.
        /// </summary>
        private DbCommand f_dbcommand;
        /// <summary>
        /// Holds text appended by AddQuery; it reaches CommandText only when Prepare runs, and
        /// Reset empties it.
        /// </summary>
        private StringBuilder f_QueryBuilder;
        /// <summary>
        /// The last reader opened; it is closed before the next execute and on dispose, and exposed
        /// through Reader.
        /// </summary>
        private DbDataReader f_reader;
        private RDBMSType f_rdbmsType;

        public DBCommandWrapper(DBConnection Connection)
        {
            Assertion.Assigned(Connection, true );
            // The command comes from the connection's provider object, so its parameter and reader
            // types are that provider's.
            this.f_dbcommand = Connection.GetConnectionObject().CreateCommand();

            // the timeout has to be set to zero befre execute, as it default to 30 seconds.
            f_dbcommand.CommandTimeout = 0;
            f_QueryBuilder = new StringBuilder();
            // Cached so StoredProcInfo can choose provider-specific parameter and reader handling
            // without the connection.
            f_rdbmsType = Connection.DBConnectionType;
        }

        public RDBMSType DatabaseType { get { return f_rdbmsType; } }

        public override void Cancel()
        {
            f_dbcommand.Cancel();
        }

        public override string CommandText
        {
            get
            {
                return f_dbcommand.CommandText;
            }
            set
            {
                f_dbcommand.CommandText = value;
            }
        }

        public override int CommandTimeout
        {
            get
            {
                return f_dbcommand.CommandTimeout;
            }
            set
            {
                f_dbcommand.CommandTimeout = value;
            }
        }

        public override CommandType CommandType
        {
            get
            {
                return f_dbcommand.CommandType;
            }
            set
            {
                f_dbcommand.CommandType = value;
            }
        }

        protected override DbParameter CreateDbParameter()
        {
            return f_dbcommand.CreateParameter();
        }

        protected override DbConnection DbConnection
        {
            get
            {
                return f_dbcommand.Connection;
            }
            set
            {
                f_dbcommand.Connection = value;
            }
        }

        protected override DbParameterCollection DbParameterCollection
        {
            get { return f_dbcommand.Parameters; }
        }

        protected override DbTransaction DbTransaction
        {
            get
            {
                return f_dbcommand.Transaction;
            }
            set
            {
                f_dbcommand.Transaction = value;
            }
        }

        /// <summary>
        /// Always reports false; assigned values are ignored.
        /// </summary>
        public override bool DesignTimeVisible
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            // Closing the previous reader first keeps at most one reader open per wrapper; its
            // Reader reference is then replaced.
            if (Assertion.Assigned(f_reader, false)) f_reader.Close();
            f_reader = f_dbcommand.ExecuteReader(behavior);

            return f_reader;
        }

        public override int ExecuteNonQuery()
        {
            return f_dbcommand.ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            return f_dbcommand.ExecuteScalar();
        }

        public override void Prepare()
        {
            // Prepare replaces CommandText with the built text, so text set directly, such as a
            // stored procedure name, is overwritten by whatever the builder holds, even an empty
            // string.
            this.CommandText = f_QueryBuilder.ToString();
            f_dbcommand.Prepare();
        }

        public override UpdateRowSource UpdatedRowSource
        {
            get
            {
                return f_dbcommand.UpdatedRowSource;
            }
            set
            {
                f_dbcommand.UpdatedRowSource = value;
            }
        }

        public void SetStoredProcName(string SpName)
        {
            this.CommandType = System.Data.CommandType.StoredProcedure;
            this.CommandText = SpName;
            // Clearing here means parameters must be added after the name is set, as
            // SetStoredProcInformation does.
            f_dbcommand.Parameters.Clear();
        }

        public void AddQuery(string Query)
        {
            this.CommandType = System.Data.CommandType.Text;
            // Text is appended without separators, so callers supply their own spacing; for
            // example AddQuery("SELECT 1") then AddQuery("FROM DUAL") yields "SELECT 1FROM DUAL".
            f_QueryBuilder.Append(Query);
        }

        public void Reset()
        {
            f_QueryBuilder.Clear();
            this.CommandType = System.Data.CommandType.Text;
            this.CommandText = "";
        }

        public DbDataReader Reader { get { return f_reader; } }

        protected override void Dispose(bool disposing)
        {
            // The open reader is closed and the provider command disposed with the wrapper.
            if (disposing)
            {
                if (Assertion.Assigned(f_reader, false)) f_reader.Close();
                f_dbcommand.Dispose();
            }
            base.Dispose(disposing);
        }

        public void SetStoredProcInformation(StoredProcInfo Info, object[] Params = null)
        {
            if (Assertion.Assigned(Info, false))
            {
                // Order matters: the back reference comes first, then the name, which clears
                // parameters, and only then are parameters added.
                Info.SetCommandWrapper(this);
                SetStoredProcName(Info.GetStoredProcName());
                Info.AddParameters(this, Params);
            }
        }

        public StoredProcInfo SetStoredProcInformation(Type StoredProcInfoType, object[] Params = null)
        {
            // Creates the stored proc information object for the given type.
            if (Assertion.Assigned(StoredProcInfoType, false))
            {
                // The type needs a public parameterless constructor, and the cast throws if it
                // does not derive from StoredProcInfo; a null type returns null with nothing
                // changed.
                StoredProcInfo Info = (StoredProcInfo)Activator.CreateInstance(StoredProcInfoType);
                SetStoredProcInformation(Info, Params);
                return Info;
            }
            return null;
        }
    }

    public abstract class StoredProcInfo
    {
        /// <summary>
        /// Set by SetCommandWrapper; GetDataReader returns null while it is unassigned.
        /// </summary>
        protected DBCommandWrapper Wrapper;

        public abstract string GetStoredProcName();

        public virtual void AddParameters(DBCommandWrapper Wrapper, object[] Params = null)
        {
        }

        public virtual DbParameter CreateParameter(DBCommandWrapper Wrapper, String ParamName, CommonDbType dbType, Object Value = null, ParameterDirection Direction = ParameterDirection.Input)
        {
            DbParameter Param = null;

            switch (Wrapper.DatabaseType)
            {
                case RDBMSType.MSSQL:
                    {
                        Param = new System.Data.SqlClient.SqlParameter();
                        ((System.Data.SqlClient.SqlParameter)Param).SqlDbType = (System.Data.SqlDbType)dbType;
                        break;
                    }
                // Any other database type leaves Param null, so the method returns null and no
                // properties are set.
                default:
                    {
                        // for future use.
                        break;
                    }
            }

            if (Assertion.Assigned(Param, false))
            {
                Param.Direction = Direction;
                Param.Value = Value;
                Param.ParameterName = ParamName;
            }

            return Param;
        }

        public virtual DbDataReader GetDataReader(String ParamName)
        {
            if (Assertion.Assigned(Wrapper, false))
            {
                if (Wrapper.DatabaseType == RDBMSType.Oracle)
                {
                    // The named parameter must hold an OracleRefCursor after execution; any other
                    // value makes the cast throw.
                    return ((OracleRefCursor)Wrapper.Parameters[ParamName].Value).GetDataReader();
                }
            }

            return null;
        }

        public void SetCommandWrapper(DBCommandWrapper CommandWrapper)
        {
            Wrapper = CommandWrapper;
        }

        ~StoredProcInfo()
        {
            Wrapper = null;
        }
    }


}
