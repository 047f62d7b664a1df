/*
 * Builds DbContextOdbc instances from a connection string and timeout that are fixed at
 * construction. Any exception while building the context is logged at two levels and then
 * rethrown.
 */
using ZALTEVAN.Core;
using ZALTEVAN.Core.Logging;
using System;

namespace DapperV2
{
    public class DefaultOdbcContextFactory : IDbContextFactory
    {
        private string _connectionString;
        private string _dbOwner;
        private TimeSpan _timeout;

        private ILogger _logger;

        public DefaultOdbcContextFactory(string connectionString, string dbOwner,
            TimeSpan timeout, ILogger logger)
        {
            _connectionString = connectionString;
            _dbOwner = dbOwner;
            _timeout = timeout;
            _logger = logger;
        }

        public DbContext CreateDbContext()
        {
            try
            {
                // Each call returns a new context, and the factory keeps no reference to the
                // contexts it hands out.
                return new DbContextOdbc(_connectionString, _timeout);
            }
            catch (Exception exc)
            {
                var original = exc.GetOriginalException();
                _logger.Trace($"error in CreateDBContext(): {original.Message}");
                _logger.Debug($"  {original.StackTrace}");
                throw;
            }
        }
    }
}
