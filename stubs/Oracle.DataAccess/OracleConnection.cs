// Stand-in for Oracle's ODP.NET OracleConnection: no Oracle client or server can be had here. It
// takes HOST, PORT, SERVICE_NAME, User Id and Password out of an Oracle connection string and
// hands the work on to SqlClient against the SQL Server stand-in (stubs/sqlserver).
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

namespace Oracle.DataAccess.Client
{
    public class OracleConnection : DbConnection
    {
        private string f_ConnectionString = "";
        private readonly SqlConnection f_Connection = new SqlConnection();

        private static string Part(string ConnectionString, string Name)
        {
            Match M = Regex.Match(ConnectionString, @"\(\s*" + Name + @"\s*=\s*([^)]*?)\s*\)|(?:^|;)\s*" + Name + @"\s*=\s*([^;]*)", RegexOptions.IgnoreCase);
            return M.Groups[1].Success ? M.Groups[1].Value : M.Groups[2].Value.Trim();
        }

        public override string ConnectionString
        {
            get => f_ConnectionString;
            set
            {
                f_ConnectionString = value ?? "";
                SqlConnectionStringBuilder Builder = new SqlConnectionStringBuilder();
                // A Data Source that is a TNS alias, which ODP.NET resolves, yields no server in
                // this stub.
                Builder.DataSource = Part(f_ConnectionString, "HOST") + "," + Part(f_ConnectionString, "PORT");
                Builder.InitialCatalog = Part(f_ConnectionString, "SERVICE_NAME");
                Builder.UserID = Part(f_ConnectionString, "User Id");
                Builder.Password = Part(f_ConnectionString, "Password");
                f_Connection.ConnectionString = Builder.ConnectionString;
            }
        }

        public override string Database => f_Connection.Database;
        public override string DataSource => f_Connection.DataSource;
        /// <summary>
        /// This gives the SQL Server's version string, where ODP.NET gives the Oracle server's.
        /// </summary>
        public override string ServerVersion => f_Connection.ServerVersion;
        public override ConnectionState State => f_Connection.State;

        public override void Open() => f_Connection.Open();
        public override void Close() => f_Connection.Close();
        public override void ChangeDatabase(string databaseName) => f_Connection.ChangeDatabase(databaseName);
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => f_Connection.BeginTransaction(isolationLevel);
        protected override DbCommand CreateDbCommand() => f_Connection.CreateCommand();

        protected override void Dispose(bool disposing)
        {
            if (disposing) f_Connection.Dispose();
            base.Dispose(disposing);
        }
    }
}
