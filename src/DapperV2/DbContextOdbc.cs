/*
 * Supplies a DbContext whose connections are ODBC connections opened from the base class's
 * connection string.
 */
using System;
namespace DapperV2
{
    public class DbContextOdbc:DbContext
    {
        public DbContextOdbc(string connectionString,  TimeSpan timeout) :
            base(connectionString,  timeout)
        {
        }

        override protected System.Data.IDbConnection CreateConnection()
        {
            try
            {
                return new System.Data.Odbc.OdbcConnection(ConnectionString);
            }
            catch (Exception )
            {
                // Rethrows unchanged, which keeps the original stack trace.
                throw;
            }
        }

    }
}
