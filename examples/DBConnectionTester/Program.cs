/*
 * Reads the kind, server, database, user and password from the command line into a
 * DBConnectionManager and lets FormDBConnectionTester check them; the exit code is 0 if confirmed,
 * 1 if not and 2 for a wrong argument count.
 */
using System;
using CoreFrameworkLibrary.DB;

namespace DBConnectionTester
{
    /// <summary>
    /// The library's example: checks a database connection with FormDBConnectionTester.
    /// Usage: DBConnectionTester.exe MSSQL|Oracle|MYSQL SERVER DATABASE USER PASSWORD
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment for the tester form.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length != 5)
            {
                Console.WriteLine("Usage: DBConnectionTester.exe MSSQL|Oracle|MYSQL SERVER DATABASE USER PASSWORD");
                return 2;
            }
            DBConnectionManager Manager = new DBConnectionManager();
            // Parsing ignores case, so "oracle" works; an unknown name throws ArgumentException,
            // which nothing here catches.
            Manager.Params.DatabaseType = (RDBMSType)Enum.Parse(typeof(RDBMSType), args[0], true);
            Manager.Params.ServerAddress = args[1];
            Manager.Params.DatabaseName = args[2];
            Manager.Params.UserName = args[3];
            Manager.Params.Password = args[4];
            bool Confirmed = FormDBConnectionTester.Execute(Manager);
            Console.WriteLine(Confirmed ? "Connection confirmed." : "Connection not confirmed.");
            return Confirmed ? 0 : 1;
        }
    }
}
