/*
 * Factory abstraction that hands out new IUnitOfWork instances.
 */
namespace DapperV2.UnitOfWork
{
    public interface IUnitOfWorkFactory
    {
        IUnitOfWork CreateUnitOfWork();
    }
}
