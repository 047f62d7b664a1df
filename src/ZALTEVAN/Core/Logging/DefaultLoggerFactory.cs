/*
 * Builds named child loggers from one base logger, each gated by a boolean observable that
 * switches its output on or off. Without an observable, DummyObservable emits true once on
 * subscription, so the loggers it yields stay enabled.
 */
using System;
using ZALTEVAN.Core.Logging.Extensions;

namespace ZALTEVAN.Core.Logging
{
    public class DefaultLoggerFactory : ILoggerFactory
    {
        private ILogger _logger;
        private IObservable<bool> _activation;

        public DefaultLoggerFactory(ILogger logger, IObservable<bool> activation)
        {
            _logger = logger;
            _activation = activation;
        }

        public DefaultLoggerFactory(ILogger logger)
        {
            _logger = logger;
            _activation = new DummyObservable();
        }

        public ILogger Create(string name)
        {
            // A plain ILogger is first wrapped so it supports contexts. A context named by the
            // argument is then derived and gated through Maybe with the activation observable.
            return _logger.AsContextLogger().CreateContext(name).Maybe(_activation);
        }

        public ILogger Create<T>()
        {
            return _logger.AsContextLogger().CreateContext(typeof(T).Name).Maybe(_activation);
        }
    }

    internal class DummyObservable : IObservable<bool>
    {
        private bool _result;

        internal DummyObservable()
        {
            _result = true;
        }

        internal DummyObservable(bool result)
        {
            _result = result;
        }

        public IDisposable Subscribe(IObserver<bool> observer)
        {
            var ret = new DummySubscription(observer);
            // The fixed value is pushed synchronously during Subscribe, before the subscription is
            // returned, and is never pushed again.
            observer.OnNext(_result);
            return ret;
        }
    }

    internal class DummySubscription : IDisposable
    {
        private IObserver<bool> _observer;
        public DummySubscription(IObserver<bool> observer)
        {
            _observer = observer;
        }

        public void Dispose()
        {
            // Disposing the subscription sends OnCompleted to the observer.
            _observer.OnCompleted();
        }
    }
}
