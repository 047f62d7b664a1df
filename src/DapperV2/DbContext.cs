/*
 * Subclasses supply the connection through CreateConnection. BeginTransaction must run before
 * Commit or Rollback, and both of those go through EndTransaction, which disposes and clears the
 * transaction and connection so IsTransactionStarted turns false again.
 */
using System;
using System.Data;

namespace DapperV2
{
    /// <summary>
    /// A delegate whose result is itself a function that produces a DbContext.
    /// </summary>
    internal delegate Func<DbContext> GetDbContext();

    /// <summary>
    /// A connection and its transaction: the connection is created and opened when the transaction
    /// begins, and closed when the transaction is committed or rolled back.
    /// </summary>
    public abstract class DbContext
    {
        private IDbConnection _connection;
        private IDbTransaction _transaction;

        protected DbContext(string connectionString, TimeSpan timeout)
            : this(connectionString, null, timeout)
        {
        }

        protected DbContext(string connectionString, string dbOwner, TimeSpan timeout)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; private set; }

        public bool IsTransactionStarted { get { return _transaction != null; } }

        protected abstract IDbConnection CreateConnection();

        public void BeginTransaction()
        {
            _connection = CreateConnection();
            _connection.Open();
            _transaction = _connection.BeginTransaction();
        }

        /// <summary>
        /// Needs a prior BeginTransaction; without one _transaction is null and the call throws.
        /// </summary>
        public void Commit()
        {
            _transaction.Commit();
            EndTransaction();
        }

        public void Rollback()
        {
            _transaction.Rollback();
            EndTransaction();
        }

        /// <summary>
        /// The transaction is disposed before its connection, and both fields are nulled so a later
        /// BeginTransaction starts fresh.
        /// </summary>
        private void EndTransaction()
        {
            _transaction.Dispose();
            _transaction = null;
            _connection.Dispose();
            _connection = null;
        }
    }
}
