/*
 * Extends a logger with exception dumping, discarding and disposal, so it can sit in a using
 * block.
 */
namespace ZALTEVAN.Core.Logging.Extensions
{
    public interface ILoggerGuard : ILogger, System.IDisposable
    {
        void DumpException(System.Exception ex);
        void Discard();
    }
}
