/*
 * Declares a five-level text logger, plus a factory that creates loggers either by name or by a
 * type parameter.
 */
namespace ZALTEVAN.Core.Logging
{
    public interface ILogger
    {
        void Trace(string sTexto);
        void Debug(string sTexto);
        void Error(string sTexto);
        void Info(string sTexto);
        void Warning(string sTexto);
    }

    public interface ILoggerFactory
    {
        ILogger Create(string name);
        ILogger Create<T>();
    }
}
