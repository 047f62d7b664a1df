/*
 * Builds MSSQLAdoDBContext instances from a connection configuration that is read again on each
 * CreateDbContext call. The configuration comes either from fixed values captured at construction
 * or from a provider the caller supplies. Failures while reading the configuration or building the
 * context are logged and then rethrown.
 */
using ZALTEVAN.Core;
using ZALTEVAN.Core.Logging;
using System;

namespace DapperV2
{
    public class DbConnectionConfiguration
    {
        public string ConnectionString { get; set; }
        public string DbOwner { get; set; }
        public TimeSpan Timeout { get; set; }

        public DbConnectionConfiguration(string connectionString, string dbOwner, TimeSpan timeout)
        {
            this.ConnectionString = connectionString;
            this.DbOwner = dbOwner;
            this.Timeout = timeout;
        }
    }
    public class DefaultADODbContextFactory : IDbContextFactory
    {
        ILogger _logger;
        /// <summary>
        /// Invoked once per CreateDbContext, so a provider can return different settings for each
        /// new context.
        /// </summary>
        private Func<DbConnectionConfiguration> _get_config;

        public DefaultADODbContextFactory(string connectionString, string dbOwner,
            TimeSpan timeout, ILogger logger)
        {
            _get_config = () => new DbConnectionConfiguration(connectionString, dbOwner, timeout);
            _logger = logger;
        }

        public DefaultADODbContextFactory(Func<DbConnectionConfiguration> config_provider, ILogger logger)
        {
            _get_config = config_provider;
            _logger = logger;
        }

        public DbContext CreateDbContext()
        {
            try
            {
                var config = _get_config();
                return new MSSQLAdoDBContext(config.ConnectionString, config.DbOwner, config.Timeout,_logger);
            }
            catch (Exception exc)
            {
                var original = exc.GetOriginalException();
                // The message goes to Trace and the stack trace to Debug; the bare throw then
                // rethrows the original exception with its stack intact.
                _logger.Trace($"error in CreateDBContext(): {original.Message}");
                _logger.Debug($"  {original.StackTrace}");
                throw;
            }
        }
    }
}
