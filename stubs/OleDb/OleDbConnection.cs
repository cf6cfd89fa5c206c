// Stand-in for System.Data.OleDb where its OLE DB providers (SQLNCLI11, MSOLAP) can't be had:
// OleDbConnection opens the SQLite database named by the connection string's "initial catalog"
// (a file, or :memory:) and leaves its other keys aside.
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection : SqliteConnection
    {
        public OleDbConnection(string connectionString)
            : base("Data Source=" + new DbConnectionStringBuilder { ConnectionString = connectionString }["initial catalog"])
        {
        }
    }
}
