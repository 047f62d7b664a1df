/*
 * Provides a DbContext backed by SQL Server connections and lets callers open a unit of work on
 * it.
 */
using DapperV2.UnitOfWork;
using ZALTEVAN.Core.Logging;
using System;
using System.Data;
using System.Xml.Serialization;

namespace DapperV2
{
    public class MSSQLAdoDBContext:DbContext
    {
        private string _connString;
        private ILogger _logger;
        public MSSQLAdoDBContext(string connString, string dbowner, TimeSpan timeout, ILogger logger)
            :base(connString, dbowner, timeout)
        {
            this._connString = connString;
            this._logger = logger;
        }

        override protected IDbConnection CreateConnection()
        {
            try
            {
                return new System.Data.SqlClient.SqlConnection(ConnectionString);
            }
            catch (Exception )
            {

                throw;
            }
        }

        /// <summary>
        /// The returned UnitOfWork begins a transaction on this context at once, and disposing it
        /// rolls back unless SaveChanges committed first. This instance method is chosen over the
        /// extension method of the same name.
        /// </summary>
        public IUnitOfWork CreateUnitOfWork()
        {
            return new UnitOfWork.UnitOfWork(this);
        }
    }
}
