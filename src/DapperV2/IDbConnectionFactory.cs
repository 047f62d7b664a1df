/*
 * Abstraction that yields an IDbConnection; implementers choose the provider.
 */
using System.Data;

namespace DapperV2
{
    public interface IDbConnectionFactory
    {
        IDbConnection CreateConnection();
    }
}
