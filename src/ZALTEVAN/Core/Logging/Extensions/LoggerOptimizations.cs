/*
 * Wrappers that decide on each call whether a message reaches an inner logger. MaybeLogger turns
 * its condition into a severity threshold computed on every call. The extension methods build that
 * condition from a boolean function, a boolean observable (through ConditionObserver) or an
 * integer observable (through ThresholdObserver). The observers cache the latest pushed value, so
 * checks only read a field. MaybeContextLogger applies a boolean gate to context loggers and
 * carries it into child contexts. AsContextLogger lets a plain ILogger stand in where contexts are
 * expected.
 */
using WelnoVia;
using System;

namespace ZALTEVAN.Core.Logging.Extensions
{
    public interface IMaybeLogger : ILogger
    {
    }

    public interface IObservableMaybeLogger : IMaybeLogger
    {
    }

    public interface IMaybeContextLogger : IContextLogger
    {
    }

    public interface ISafeContextLogger : IContextLogger
    {
    }

    public static class LoggerExtensions
    {
        public static IMaybeLogger Maybe(
            this ILogger logger,
            Func<bool> condition)
        {
            return new MaybeLogger(logger, condition);
        }

        public static IMaybeLogger Maybe(
            this ILogger logger,
            IObservable<bool> condition)
        {
            // The logger reads whatever value the observable last pushed, and it reads false until
            // the first push.
            ConditionObserver observer = new ConditionObserver();
            Func<bool> accesor = observer.SubscribeTo(condition);
            return new MaybeLogger(logger, accesor);
        }

        public static IMaybeLogger Threshold(
            this ILogger logger,
            IObservable<int> level_condition)
        {
            // The threshold is -1 until the observable pushes its first value.
            var observer = new ThresholdObserver();
            var level = observer.SubscribeTo(level_condition);
            return new MaybeLogger(logger, level);
        }

        public static IMaybeLogger Safe(this ILogger logger)
        {
            // Always on, which gives a threshold of Debug. With a null logger the threshold is
            // None instead.
            return new MaybeLogger(logger, () => true);
        }

        /// <summary>
        /// Because the condition includes a null check, calls on a Safe-wrapped null context logger
        /// do nothing.
        /// </summary>
        public static ISafeContextLogger Safe(this IContextLogger logger)
        {
            return new MaybeContextLogger(logger, () => true);
        }

        public static IContextLogger AsContextLogger(this ILogger logger)
        {
            // Returns the same instance when it already supports contexts, and otherwise wraps it.
            return logger as IContextLogger ?? new ContextLoggerAdapter(logger);
        }
    }

    public class MaybeLogger : IMaybeLogger
    {
        protected ILogger _logger;
        /// <summary>
        /// Holds a threshold, not a flag: a message of severity s is forwarded when the threshold
        /// is at most s's value.
        /// </summary>
        protected Func<int> _condition;

        public MaybeLogger(
            ILogger logger,
            Func<bool> on_off_condition)
        {
            _logger = logger;
            if (logger == null)
            {
                // With no logger, the threshold is fixed at None whatever the condition says.
                _condition = () => (int)eSeveridadTrace.None;
            }
            else
            {
                // On maps to Debug and off maps to None, and the condition is evaluated again on
                // every log call.
                _condition = () => (on_off_condition())
                    ? (int)eSeveridadTrace.Debug : (int)eSeveridadTrace.None;
            }
        }

        public MaybeLogger(
            ILogger logger,
            Func<int> level_condition)
        {
            _logger = logger;
            if (logger == null)
            {
                _condition = () => (int)eSeveridadTrace.None;
            }
            else
            {
                // The integer is used as the threshold exactly as supplied.
                _condition = level_condition;
            }
        }

        public void Debug(string sTexto)
        {
            if (_condition() <= (int)eSeveridadTrace.Debug)
            {
                _logger.Debug(sTexto);
            }
        }

        public void Trace(string sTexto)
        {
            if (_condition() <= (int)eSeveridadTrace.Trace)
            {
                _logger.Trace(sTexto);
            }
        }

        public void Info(string sTexto)
        {
            if (_condition() <= (int)eSeveridadTrace.Info)
            {
                _logger.Info(sTexto);
            }
        }

        public void Warning(string sTexto)
        {
            if (_condition() <= (int)eSeveridadTrace.Warning)
            {
                _logger.Warning(sTexto);
            }
        }

        public void Error(string sTexto)
        {
            if (_condition() <= (int)eSeveridadTrace.Error)
            {
                _logger.Error(sTexto);
            }
        }
    }

    public class MaybeContextLogger : IMaybeContextLogger, ISafeContextLogger, IContextLogger
    {
        protected IContextLogger _logger;
        protected Func<bool> _condition;

        public MaybeContextLogger(
            IContextLogger logger,
            Func<bool> condition)
        {
            _logger = logger;
            // The null test runs before the caller's condition, so a null logger never evaluates
            // it. This composed function is what child contexts inherit.
            _condition = () => _logger != null && condition();
        }

        public void Trace(string sTexto)
        {
            if (_condition())
            {
                _logger.Trace(sTexto);
            }
        }

        public void Debug(string sTexto)
        {
            if (_condition())
            {
                _logger.Debug(sTexto);
            }
        }

        public void Error(string sTexto)
        {
            if (_condition())
            {
                _logger.Error(sTexto);
            }
        }

        public void Info(string sTexto)
        {
            if (_condition())
            {
                _logger.Info(sTexto);
            }
        }

        public void Warning(string sTexto)
        {
            if (_condition())
            {
                _logger.Warning(sTexto);
            }
        }

        public IContextLogger CreateContext(
            string category,
            int id = 0,
            string correlation = "",
            bool tab = false)
        {
            // With no logger, the wrapper returns itself instead of deriving a child.
            if (_logger == null) return this;
            // The child gets the parent's composed condition, so turning the source condition off
            // silences the parent and all its children together.
            return new MaybeContextLogger(_logger.CreateContext(category, id, correlation, tab), _condition);
        }
    }

    public class ConditionObserver : IObserver<bool>, IDisposable
    {
        private bool _current_value;
        private IDisposable _subscription;

        public ConditionObserver()
        {
            _current_value = false;
        }

        public Func<bool> SubscribeTo(IObservable<bool> obs_condition)
        {
            _subscription = obs_condition.Subscribe(this);
            // The returned function reads the field on every call, so later OnNext values take
            // effect without subscribing again.
            return () => _current_value;
        }

        // IObserver uses OnError and OnCompleted to signal errors 
        // or the end of a data sequence.
        public void OnCompleted()
        {
        }

        /// <summary>
        /// Completion and errors are ignored, so the last pushed value stays in force.
        /// </summary>
        public void OnError(Exception error)
        {
        }

        // OnNext method is called by the Observable 
        // to provide data to the subscriber and DO the work!
        public void OnNext(bool value)
        {
            _current_value = value;
        }

        #region IDisposable Support

        private bool disposedValue = false; // Para detectar llamadas redundantes

        /// <summary>
        /// The subscription is disposed only once; repeated calls find disposedValue set and do
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (_subscription != null)
                    {
                        _subscription.Dispose();
                        _subscription = null;
                    }
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }

    public class ThresholdObserver : IObserver<int>, IDisposable
    {
        private int _current_value;
        private IDisposable _subscription;

        public ThresholdObserver()
        {
            _current_value = -1;
        }

        public Func<int> SubscribeTo(IObservable<int> obs_condition)
        {
            _subscription = obs_condition.Subscribe(this);
            return () => _current_value;
        }

        // IObserver uses OnError and OnCompleted to signal errors 
        // or the end of a data sequence.
        public void OnCompleted()
        {
        }

        public void OnError(Exception error)
        {
        }

        // OnNext method is called by the Observable 
        // to provide data to the subscriber and DO the work!
        public void OnNext(int value)
        {
            // Any integer is accepted and becomes the threshold as is.
            _current_value = value;
        }

        #region IDisposable Support

        private bool disposedValue = false; // Para detectar llamadas redundantes

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (_subscription != null)
                    {
                        _subscription.Dispose();
                        _subscription = null;
                    }
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }

    public class ObservableMaybeLogger : IObservableMaybeLogger, IDisposable
    {
        /// <summary>
        /// Kept so Dispose can end the subscription that feeds the cached boolean.
        /// </summary>
        private ConditionObserver _condition;
        private MaybeLogger _maybe_logger;

        public ObservableMaybeLogger(
            ILogger logger,
            IObservable<bool> obs_condition)
        {
            _condition = new ConditionObserver();
            _maybe_logger = new MaybeLogger(logger,
                _condition.SubscribeTo(obs_condition)
            );
        }

        public void Trace(string sTexto)
        {
            _maybe_logger.Trace(sTexto);
        }

        public void Debug(string sTexto)
        {
            _maybe_logger.Debug(sTexto);
        }

        public void Error(string sTexto)
        {
            _maybe_logger.Error(sTexto);
        }

        public void Info(string sTexto)
        {
            _maybe_logger.Info(sTexto);
        }

        public void Warning(string sTexto)
        {
            _maybe_logger.Warning(sTexto);
        }
        #region IDisposable Support

        private bool disposedValue = false; // Para detectar llamadas redundantes

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // This ends the subscription but leaves the cached value, so the logger keeps
                    // its last on or off state.
                    _condition.Dispose();
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }

    /// <summary>
    /// Gives a plain ILogger the context interface behind an always-on gate. CreateContext returns
    /// this same instance, so category, id, correlation and tab have no effect.
    /// </summary>
    public class ContextLoggerAdapter : MaybeLogger, IContextLogger
    {
        public ContextLoggerAdapter(ILogger logger)
            : base(logger, () => true)
        {
            _logger = logger;
        }

        public IContextLogger CreateContext(
            string category,
            int id = 0,
            string correlation = "",
            bool tab = false)
        {
            return this;
        }
    }
}
