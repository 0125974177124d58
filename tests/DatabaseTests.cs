/*
 * Runs the database layer against a Python stub that speaks for SQL Server. The SqlStandIn fixture
 * writes a one-line user list (user, password, database) and starts the stub on a free port and on
 * 1521. It then hands each test a DBConnectionManager filled with those credentials. The tests
 * open and close MSSQL and Oracle connections and drive DDL, parameterised inserts, scalar and
 * reader queries and a stored procedure through one DBCommandWrapper, then check the
 * connection-tester dialog. xUnit builds the fixture once for the class and disposes it after the
 * last test, which kills the stub.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using CoreFrameworkLibrary;
using CoreFrameworkLibrary.DB;
using Xunit;

namespace Tests
{
    /// <summary>The SQL Server stand-in on a free port and on 1521, the port the Oracle class fixes.</summary>
    public sealed class SqlStandIn : IDisposable
    {
        /// <summary>
        /// Drawn by the field initializer, so the port is known before the constructor builds the
        /// stub's command line.
        /// </summary>
        public readonly int Port = TestSupport.FreePort();
        private readonly Process Server;

        public SqlStandIn()
        {
            TestSupport.Init();
            string Users = Path.Combine(TestSupport.NewFolder(), "users.txt");
            File.WriteAllText(Users, "tester Pa55word chatdb\n");
            // The users path is quoted because temp folders may contain spaces; the stub gets the
            // file, the free SQL Server port and 1521, in that order.
            Server = TestSupport.StartPython(TestSupport.Stub("sqlserver", "sql_server.py") + " \"" + Users + "\" " + Port + " 1521", Port);
        }

        public DBConnectionManager Manager(RDBMSType Type, string Password = "Pa55word")
        {
            DBConnectionManager Manager = new DBConnectionManager();
            // MSSQL gets the "host,port" form that SqlClient uses for a non-default port. Oracle
            // gets the bare address and relies on the class's fixed port 1521, which is why the
            // stub also listens there.
            Manager.Params.ServerAddress = Type == RDBMSType.MSSQL ? "127.0.0.1," + Port : "127.0.0.1";
            Manager.Params.DatabaseName = "chatdb";
            Manager.Params.UserName = "tester";
            Manager.Params.Password = Password;
            Manager.Params.DatabaseType = Type;
            return Manager;
        }

        public void Dispose()
        {
            // Ends the stub process once every test in the class has run.
            Server.Kill();
        }
    }

    public class FindMessage : StoredProcInfo
    {
        public override string GetStoredProcName() { return "find_message"; }
        public override void AddParameters(DBCommandWrapper Wrapper, object[] Params = null)
        {
            Wrapper.Parameters.Add(CreateParameter(Wrapper, "@id", CommonDbType.Int, Params[0]));
            Wrapper.Parameters.Add(CreateParameter(Wrapper, "@prefix", CommonDbType.NVarChar, Params[1]));
        }
    }

    // A modal dialog disables the other windows, so the classes that open windows never run at once.
    [Collection("Windows")]
    public class DatabaseTests : IClassFixture<SqlStandIn>
    {
        private readonly SqlStandIn StandIn;

        public DatabaseTests(SqlStandIn StandIn) { this.StandIn = StandIn; }

        /// <summary>
        /// Builds a provider-specific parameter through the wrapper; every parameter made here gets
        /// Size 100, whether it holds an int or a string.
        /// </summary>
        private static DbParameter Parameter(DBCommandWrapper Wrapper, string Name, DbType Type, object Value)
        {
            DbParameter P = Wrapper.CreateParameter();
            P.ParameterName = Name;
            P.DbType = Type;
            P.Size = 100;
            P.Value = Value;
            return P;
        }

        [Theory]
        [InlineData(RDBMSType.MSSQL, typeof(MSSQLConnectionClass))]
        [InlineData(RDBMSType.Oracle, typeof(OracleConnectionClass))]
        public void ConnectionsOpenCloseAndRefuseAWrongPassword(RDBMSType Type, Type Expected)
        {
            // The manager picks the concrete connection class from Params.DatabaseType, which the
            // theory's second argument checks.
            DBConnection Connection = StandIn.Manager(Type).CreateConnection(null);
            Assert.IsType(Expected, Connection);
            Assert.Equal(Type, Connection.DBConnectionType);
            Connection.Active = true;
            Assert.True(Connection.Active);
            Assert.Equal(ConnectionState.Open, Connection.GetConnectionObject().State);
            Connection.Active = false;
            Assert.False(Connection.Active);
            Assert.Equal(ConnectionState.Closed, Connection.GetConnectionObject().State);

            // Both ports lead to the same stub, so the test expects a SqlException with "Login
            // failed" for either type, and Active must stay false after the failed open.
            DBConnection Refused = StandIn.Manager(Type, "wrong").CreateConnection(null);
            Assert.Contains("Login failed", Assert.Throws<SqlException>(() => Refused.Active = true).Message);
            Assert.False(Refused.Active);
        }

        [Fact]
        public void CommandWrapperRunsQueriesAndStoredProcedures()
        {
            DBConnection Connection = StandIn.Manager(RDBMSType.MSSQL).CreateConnection(null);
            Connection.Active = true;
            DBCommandWrapper Wrapper = Connection.CreateCommandWrapper();
            // The two statements build up one batch: AddQuery appends to CommandText, which Reset
            // later empties.
            Wrapper.AddQuery("CREATE TABLE messages (id INTEGER, body TEXT, score REAL); ");
            Wrapper.AddQuery("CREATE PROCEDURE find_message @id INT, @prefix NVARCHAR(10) AS SELECT @prefix || body FROM messages WHERE id = @id");
            Wrapper.Prepare();
            Wrapper.ExecuteNonQuery();

            // Reset clears only the command text; parameters are cleared separately where they
            // must go.
            Wrapper.Reset();
            Assert.Equal("", Wrapper.CommandText);
            Wrapper.AddQuery("INSERT INTO messages VALUES (@id, @body, 2.5)");
            Wrapper.Parameters.Add(Parameter(Wrapper, "@id", DbType.Int32, 7));
            Wrapper.Parameters.Add(Parameter(Wrapper, "@body", DbType.String, "hello"));
            Wrapper.Prepare();
            Assert.Equal(1, Wrapper.ExecuteNonQuery());
            // Re-running the prepared insert with only @id changed adds a second row, id 8, also
            // with body "hello".
            Wrapper.Parameters[0].Value = 8;
            Assert.Equal(1, Wrapper.ExecuteNonQuery());

            Wrapper.Reset();
            Wrapper.Parameters.Clear();
            Wrapper.AddQuery("SELECT COUNT(*) FROM messages");
            Wrapper.Prepare();
            // Rows 7 and 8 give a count of 2, which comes back as a 64-bit integer.
            Assert.Equal(2L, Wrapper.ExecuteScalar());

            Wrapper.Reset();
            Wrapper.AddQuery("SELECT id, body, score FROM messages ORDER BY id");
            Wrapper.Prepare();
            DbDataReader First = Wrapper.ExecuteReader();
            Assert.True(First.Read());
            // Integer columns read back as Int64 and REAL as double, matching the values inserted
            // above.
            Assert.Equal(7L, First.GetInt64(0));
            Assert.Equal("hello", First.GetString(1));
            Assert.Equal(2.5, First.GetDouble(2));
            // A new reader closes the one before it.
            DbDataReader Second = Wrapper.ExecuteReader();
            Assert.True(First.IsClosed);
            Assert.Same(Second, Wrapper.Reader);
            Second.Close();

            // Switches the wrapper to stored-procedure mode. With {8, "re: "} the procedure
            // prefixes row 8's body, giving "re: hello". No reader is registered under "@id", so
            // GetDataReader returns null.
            StoredProcInfo Info = Wrapper.SetStoredProcInformation(typeof(FindMessage), new object[] { 8, "re: " });
            Assert.Equal(CommandType.StoredProcedure, Wrapper.CommandType);
            Assert.Equal("re: hello", Wrapper.ExecuteScalar());
            Assert.Null(Info.GetDataReader("@id"));

            Wrapper.Reset();
            // Drops the @id and @prefix parameters that FindMessage added, so the plain query
            // carries none.
            Wrapper.Parameters.Clear();
            Wrapper.AddQuery("SELECT missing FROM messages");
            Wrapper.Prepare();
            // An unknown column fails on execution, not on Prepare.
            Assert.Throws<SqlException>(() => Wrapper.ExecuteScalar());
            Connection.Active = false;
        }

        [Fact]
        public void ConnectionTesterConfirmsAGoodConnectionAndAssertsOnMySql()
        {
            Assert.True(FormDBConnectionTester.Execute(StandIn.Manager(RDBMSType.MSSQL)));
            // No MySQL connection class exists, so the dialog's assertion reports it.
            Exception Reported = null;
            // The dialog's failure is raised on the UI thread and reaches
            // Application.ThreadException. The handler keeps the first exception and closes every
            // open form so the modal dialog returns. OpenForms is copied first because closing a
            // form removes it from that collection mid-loop.
            System.Threading.ThreadExceptionEventHandler Handler = (s, e) =>
            {
                Reported = Reported ?? e.Exception;
                foreach (Form Open in new System.Collections.ArrayList(Application.OpenForms)) Open.Close();
            };
            Application.ThreadException += Handler;
            // The catch covers the assertion escaping Execute directly instead of through the UI
            // thread.
            try { FormDBConnectionTester.Execute(StandIn.Manager(RDBMSType.MYSQL)); }
            catch (Exception e) { Reported = Reported ?? e; }
            // Unsubscribing keeps later tests in the Windows collection from hitting this handler.
            Application.ThreadException -= Handler;
            Assert.IsType<AssertionFailed>(Reported);
        }
    }
}
