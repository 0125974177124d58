/*
 * Builds an Oracle connection whose data source uses TCP on port 1521 with a dedicated server. The
 * host comes from the parameters' server address and the service name from the database name.
 * Setting Active to true opens the connection and setting it to false closes it. The f_active flag
 * records whether the connection really ended up open. Command wrappers created here draw their
 * commands from this connection.
 */
namespace CoreFrameworkLibrary.DB
{
    using System;
    using Oracle.DataAccess.Client;
    using System.Data;
    using System.Data.Common;

    public class OracleConnectionClass : DBConnection
    {
        bool f_active;
        private OracleConnection f_OracleConnection;

        public OracleConnectionClass(DBConnectionParams Params)
            :base(Params)
        {
            try
            {
                this.f_OracleConnection = new OracleConnection();
                // The descriptor fixes the port at 1521, so only host, service name and
                // credentials vary with Params.
                this.f_OracleConnection.ConnectionString = "Data Source=(DESCRIPTION = (ADDRESS_LIST = (ADDRESS = (PROTOCOL = TCP)(HOST = "
                    + Params.ServerAddress + ")(PORT = 1521)))(CONNECT_DATA = (SERVER = DEDICATED)(SERVICE_NAME = " + Params.DatabaseName + ")));;User Id=" + Params.UserName + ";Password=" + Params.Password;
            }
            catch (Exception Ex)
            {
                // On failure the error is only logged, so construction still completes.
                Logger.WriteLog("OracleConnectionClass.Connection Exception:" + Ex, Interfaces.LogType.General);
            }
        }

        ~OracleConnectionClass()
        {
            // The connection is missing after a failed constructor, and may be finalized already;
            // an exception here would end the process.
            try
            {
                this.f_OracleConnection?.Dispose();
            }
            catch { }
        }

        #region Overridden Methods
        protected override Boolean GetActive()
        {
            return f_active;
        }

        protected override void SetActive(Boolean value)
        {
            if (value)
            {
                try
                {
                    this.f_OracleConnection.Open();
                }
                catch (Exception ex)
                {
                    Logger.WriteLog(this.ToString() + ":Error opening connection. " + ex.Message, Interfaces.LogType.General);

                    // Rethrowing skips the f_active update below, so a failed open leaves the
                    // previous state in place.
                    throw;
                }
            }
            else
            {
                if (base.Active)
                {
                    this.f_OracleConnection.Close();
                }
            }
            // Active reads true only when opening was requested and the provider reports Open;
            // closing always yields false.
            f_active = value && (this.f_OracleConnection.State == ConnectionState.Open);
        }


        public override RDBMSType DBConnectionType
        {
            get
            {
                return RDBMSType.Oracle;
            }
        }

        public override DBCommandWrapper CreateCommandWrapper()
        {
            return new DBCommandWrapper(this);
        }

        public override DbConnection GetConnectionObject()
        {
            return this.f_OracleConnection;
        }


        #endregion Overridden Methods
    }
}
