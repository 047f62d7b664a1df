/*
 * Abstraction that yields a DbContext; implementers choose the concrete subclass.
 */
namespace DapperV2
{
    public interface IDbContextFactory
    {
        DbContext CreateDbContext();
    }
}
