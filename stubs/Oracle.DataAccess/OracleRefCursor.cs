// Stand-in for ODP.NET's OracleRefCursor: a cursor made over a data reader, handing it back.
using System.Data.Common;

namespace Oracle.DataAccess.Types
{
    public class OracleRefCursor
    {
        private readonly DbDataReader f_Reader;

        public OracleRefCursor(DbDataReader Reader)
        {
            f_Reader = Reader;
        }

        public DbDataReader GetDataReader()
        {
            return f_Reader;
        }
    }
}
