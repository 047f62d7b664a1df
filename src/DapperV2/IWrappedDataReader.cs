/*
 * A data reader that also exposes the reader and command underneath it.
 */
using System.Data;

namespace DapperV2
{
    public interface IWrappedDataReader : IDataReader
    {
        IDataReader Reader { get; }
        IDbCommand Command { get; }
    }
}
