/*
 * Fans log calls out to several context loggers. LoggerHub forwards to a single logger, and
 * AndThen returns a LoggerAndThen that sends each call to the existing hub first and then to the
 * new logger. Chaining AndThen again nests these pairs, so a message reaches every logger in the
 * order they were added. CreateContext on a pair derives a context from each side and pairs the
 * results, so the fan-out carries on into child contexts.
 */
using System;

namespace ZALTEVAN.Core.Logging
{
    public class LoggerHub : MarshalByRefObject, ILoggerHub
    {
        private IContextLogger _logger;

        public LoggerHub(IContextLogger logger)
        {
            _logger = logger;
        }

        public ILoggerHub AndThen(IContextLogger logger)
        {
            return new LoggerAndThen(this, logger);
        }

        public void Trace(string sTexto)
        {
            _logger.Trace(sTexto);
        }

        public void Debug(string sTexto)
        {
            _logger.Debug(sTexto);
        }

        public void Error(string sTexto)
        {
            _logger.Error(sTexto);
        }

        public void Info(string sTexto)
        {
            _logger.Info(sTexto);
        }

        public void Warning(string sTexto)
        {
            _logger.Warning(sTexto);
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Returns the inner logger's context directly, so a child of a single hub is not itself a
        /// hub. Optional-argument defaults come from the static type at the call site, and tab
        /// defaults to false here but to true in LoggerAndThen.
        /// </summary>
        public IContextLogger CreateContext(string category, int id, string correlation, bool tab = false)
        {
            return _logger.CreateContext(category, id, correlation, tab);
        }
    }

    class LoggerAndThen : MarshalByRefObject, ILoggerHub
    {
        private IContextLogger _first;
        private IContextLogger _second;

        public LoggerAndThen(IContextLogger first, IContextLogger second)
        {
            _first = first;
            _second = second;
        }

        public ILoggerHub AndThen(IContextLogger logger)
        {
            return new LoggerAndThen(this, logger);
        }

        public void Trace(string sTexto)
        {
            // If the first logger throws, the second one is not called for that message.
            _first.Trace(sTexto);
            _second.Trace(sTexto);
        }

        public void Debug(string sTexto)
        {
            _first.Debug(sTexto);
            _second.Debug(sTexto);
        }

        public void Error(string sTexto)
        {
            _first.Error(sTexto);
            _second.Error(sTexto);
        }

        public void Info(string sTexto)
        {
            _first.Info(sTexto);
            _second.Info(sTexto);
        }

        public void Warning(string sTexto)
        {
            _first.Warning(sTexto);
            _second.Warning(sTexto);
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        public IContextLogger CreateContext(string category, int id, string correlation, bool tab = true)
        {
            var logger_first = _first.CreateContext(category, id, correlation, tab);
            var logger_second = _second.CreateContext(category, id, correlation, tab);
            // The result is always a LoggerAndThen, whether or not either side was a hub.
            return new LoggerAndThen(logger_first, logger_second);
        }
    }
}
