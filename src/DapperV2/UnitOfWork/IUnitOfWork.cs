/*
 * A unit of work that is committed with SaveChanges and released with Dispose.
 */
using System;

namespace DapperV2.UnitOfWork
{
    public interface IUnitOfWork : IDisposable
    {
        void SaveChanges();
    }
}
