/*
 * Loggers can open child contexts with a category, id, correlation and tab flag. A hub is such a
 * logger that AndThen chains to another context logger, returning a hub.
 */
namespace ZALTEVAN.Core.Logging
{
    public interface IContextLoggerBuilder
    {
        /// <summary>
        /// Only category is required; id, correlation and tab all have defaults.
        /// </summary>
        IContextLogger CreateContext(string category, int id = 0, string correlation = "", bool tab = false);
    }

    public interface IContextLogger : ILogger, IContextLoggerBuilder
    {
    }

    public interface ILoggerHub : IContextLogger, ILogger, IContextLoggerBuilder
    {
        ILoggerHub AndThen(IContextLogger logger);
    }
}
