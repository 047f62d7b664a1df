using System;

namespace DapperV2.UnitOfWork
{
    public class UnitOfWork : IUnitOfWork
    {
        private readonly DbContext _context;

        /// <summary>
        /// Constructs unit of work from a given context. Will automatically open transaction.
        /// </summary>
        /// <param name="context">Connection context.</param>
        public UnitOfWork(DbContext context)
        {
            _context = context;
            // Because the transaction starts in the constructor, the caller must Dispose, usually
            // through a using block, so uncommitted work is rolled back when SaveChanges is never
            // reached.
            _context.BeginTransaction();
        }

        /// <summary>
        /// Save current dirty changes into the datasource. Can be called only once for the current unit of work.
        /// </summary>
        /// <exception cref="InvalidOperationException" />
        public void SaveChanges()
        {
            // This throws whenever the context reports no open transaction.
            if (!_context.IsTransactionStarted)
            {
                throw new InvalidOperationException("Transaction have already been commited or disposed.");
            }
            _context.Commit();
        }

        /// <summary>
        /// Rollback all dirty changes done to the datasource.
        /// </summary>
        public void Dispose()
        {
            // If the context reports no open transaction, this does nothing. Otherwise the
            // uncommitted work is rolled back.
            if (_context.IsTransactionStarted)
            {
                _context.Rollback();
            }
        }
    }
}
