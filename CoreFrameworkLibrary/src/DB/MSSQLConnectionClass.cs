/*
 * Wraps a SqlClient connection behind the DBConnection base: the constructor builds its connection
 * string from the given parameters, and setting Active opens or closes it while a flag records the
 * state that the Active getter reports.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.OleDb;
using CoreFrameworkLibrary.Interfaces;

namespace CoreFrameworkLibrary.DB {
    public class MSSQLConnectionClass:DBConnection {
        bool f_active=false;
        SqlConnection f_SqlConnection;

        public MSSQLConnectionClass(DBConnectionParams Params):base(Params) {
            try {
                f_SqlConnection = new System.Data.SqlClient.SqlConnection();
                // Parameter values are joined directly into the string, so server, user, catalog
                // and password must not themselves contain semicolons.
                f_SqlConnection.ConnectionString = "Data Source=" + Params.ServerAddress + ";User Id=" + Params.UserName + "; Initial Catalog=" + Params.DatabaseName + ";Password=" + Params.Password + ";";
            } catch (Exception e) {
                // Errors are only logged, so the object is still built and any problem shows up
                // when the connection is used.
                Logger.WriteLog("MSSQLConnectionClass.Connection Exception:" + e, LogType.General);
            }
        }

        ~MSSQLConnectionClass() {

        }
        protected override bool GetActive() {

            return f_active;
        }
        protected override void SetActive(bool value) {
            if (value) {
                f_SqlConnection.Open();
            } else {
                // Close is only called while Active is true.
                if (Active) {
                    f_SqlConnection.Close();
                }
            }

            // Set only after Open or Close returns, so if Open throws the flag keeps its earlier
            // value.
            f_active = value;
        }
        public override RDBMSType DBConnectionType {
            get {
                return RDBMSType.MSSQL;
            }
        }
        public override DBCommandWrapper CreateCommandWrapper() {
            return new DBCommandWrapper(this);
        }
        public override DbConnection GetConnectionObject() {
            return f_SqlConnection;
        }
    }
}
