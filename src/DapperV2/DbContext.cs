using System;

namespace DapperV2
{
    /// <summary>
    /// Returns a factory that produces DbContext instances.
    /// </summary>
    internal delegate Func<DbContext> GetDbContext();
}
