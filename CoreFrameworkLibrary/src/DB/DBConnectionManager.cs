/*
 * Describes a database connection (kind, server, database, user, password) and turns it into a
 * connection object for SQL Server or Oracle. CommonDbType gives parameter types under neutral
 * names whose numbers are SqlDbType's.
 */
using System.Data;
using CoreFrameworkLibrary.Interfaces;

namespace CoreFrameworkLibrary.DB
{
    /// <summary>
    /// The order is the order of FormDBConnectionTester's combo items.
    /// </summary>
    public enum RDBMSType
    {
        /// <summary>
        /// Values are 0, 1 and 2 in declaration order, so a reorder changes what a stored number or
        /// combo index means.
        /// </summary>
        MSSQL,
        Oracle,
        MYSQL
    }

    /// <summary>
    /// Names and values are SqlDbType's, since StoredProcInfo casts one straight to the other.
    /// </summary>
    public enum CommonDbType
    {
        /// <summary>
        /// For example (SqlDbType)CommonDbType.NVarChar is SqlDbType.NVarChar; a member given any
        /// other number would cast to a different SQL Server type.
        /// </summary>
        BigInt = SqlDbType.BigInt,
        Binary = SqlDbType.Binary,
        Bit = SqlDbType.Bit,
        Char = SqlDbType.Char,
        DateTime = SqlDbType.DateTime,
        Decimal = SqlDbType.Decimal,
        Float = SqlDbType.Float,
        Image = SqlDbType.Image,
        Int = SqlDbType.Int,
        Money = SqlDbType.Money,
        NChar = SqlDbType.NChar,
        NText = SqlDbType.NText,
        NVarChar = SqlDbType.NVarChar,
        Real = SqlDbType.Real,
        UniqueIdentifier = SqlDbType.UniqueIdentifier,
        SmallDateTime = SqlDbType.SmallDateTime,
        SmallInt = SqlDbType.SmallInt,
        SmallMoney = SqlDbType.SmallMoney,
        Text = SqlDbType.Text,
        Timestamp = SqlDbType.Timestamp,
        TinyInt = SqlDbType.TinyInt,
        VarBinary = SqlDbType.VarBinary,
        VarChar = SqlDbType.VarChar,
        Variant = SqlDbType.Variant,
        Xml = SqlDbType.Xml,
        Udt = SqlDbType.Udt,
        Structured = SqlDbType.Structured,
        Date = SqlDbType.Date,
        Time = SqlDbType.Time,
        DateTime2 = SqlDbType.DateTime2,
        DateTimeOffset = SqlDbType.DateTimeOffset
    }

    public class DBConnectionParams
    {
        public string ServerAddress { get; set; }
        public string DatabaseName { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public RDBMSType DatabaseType { get; set; }
    }

    public class DBConnectionManager : CoreClass
    {
        /// <summary>
        /// Starts as an empty DBConnectionParams, so CreateConnection(null) works on a new manager,
        /// with all strings null and the type MSSQL, the enum's 0.
        /// </summary>
        public DBConnectionParams Params { get; set; } = new DBConnectionParams();

        public DBConnectionManager(ICoreClass Owner = null)
            : base(Owner, null)
        {
        }

        /// <summary>
        /// A null Params takes the manager's own. No MySQL connection class exists, so MYSQL gives
        /// null.
        /// </summary>
        public DBConnection CreateConnection(DBConnectionParams Params)
        {
            if (Params == null) Params = this.Params;
            // The default covers MYSQL and any number outside the enum, such as (RDBMSType)7, so
            // callers must handle a null result.
            switch (Params.DatabaseType)
            {
                case RDBMSType.MSSQL:
                    return new MSSQLConnectionClass(Params);
                case RDBMSType.Oracle:
                    return new OracleConnectionClass(Params);
                default:
                    return null;
            }
        }
    }
}
