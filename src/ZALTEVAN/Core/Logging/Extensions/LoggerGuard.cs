/*
 * Buffers log calls as deferred actions and writes them to a named context logger only when the
 * guard is disposed while still armed, so output appears only for runs that were not discarded.
 * Each entry is a closure over the inner logger. The shared index counter is read and incremented
 * when the closure runs at dispose time, so numbering starts at 0 and follows replay order. The
 * buffer and the armed flag are changed under _lock.
 */
using System;
using System.Collections.Generic;

namespace ZALTEVAN.Core.Logging.Extensions
{
    public class LoggerGuard : ILoggerGuard, ILogger, IDisposable
    {
        private object _lock = new object();

        private ILogger _logger;

        private List<Action> _entries;

        private bool _is_armed;

        private bool disposedValue;

        private string _name;

        int index = 0;

        public LoggerGuard(ILogger logger, string name)
        {
            _is_armed = true;
            _name = name;
            // All buffered output goes to a child context named after the guard rather than to the
            // logger passed in.
            _logger = logger.AsContextLogger().CreateContext(name, 0, string.Empty, false);
            _entries = new List<Action>();
        }

        public void Discard()
        {
            lock (_lock)
            {
                _is_armed = false;
                _entries.Clear();
            }
        }

        /// <summary>
        /// Añadir una entrada al log
        /// </summary>
        /// <param name="entry"></param>
        private void Add(Action entry)
        {
            lock (_lock)
            {
                // Keeps only the 20 newest entries. For example, after 25 calls the first five are
                // dropped and replay starts at the sixth.
                _entries.Add(entry);

                // Limitar el tamaño del log
                while (_entries.Count > 20)
                    _entries.RemoveAt(0);
            }
        }

        public void Debug(string sTexto)
        {
            Add(() => _logger.Debug("#{0}: {1}", index++, sTexto));
        }

        public void Error(string sTexto)
        {
            Add(() => _logger.Error("#{0}: {1}", index++, sTexto));
        }

        public void Info(string sTexto)
        {
            Add(() => _logger.Info("#{0}: {1}", index++, sTexto));
        }

        public void Trace(string sTexto)
        {
            Add(() => _logger.Trace("#{0}: {1}", index++, sTexto));
        }

        public void Warning(string sTexto)
        {
            Add(() => _logger.Warning("#{0}: {1}", index++, sTexto));
        }

        public void DumpException(Exception ex)
        {
            // The whole exception chain is logged under one index value, which is incremented once
            // after the dump.
            Add(() => { _DumpException(ex, this.index, 0); index++; });
        }

        public void _DumpException(Exception ex, int index, int deep)
        {
            if (ex == null) { return; }
            // Stops once deep exceeds 20, which bounds recursion over long or nested chains.
            if (deep > 20) { return; }
            deep += 1;
            // An AggregateException writes no line itself; its inner exceptions are dumped one
            // level deeper. A plain exception logs "#index-depth: Type::Message" as a Warning,
            // with depth 1 at the top, then follows InnerException.
            if (ex is AggregateException)
            {

                AggregateException aggregated = ex as AggregateException;
                foreach (var ex2 in aggregated.InnerExceptions)
                {
                    _DumpException(ex2, index, deep);
                }
            }
            else
            {
                string sEx = string.Format("{0}::{1}", ex.GetType().Name, ex.Message);
                _logger.Warning("#{0}-{1}: {2}", index, deep, sEx);


                _DumpException(ex.InnerException, index, deep);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // disposedValue makes replay happen at most once, and if Discard ran first, nothing is
            // written.
            if (!disposedValue)
            {
                if (disposing && _is_armed)
                {
                    _logger.Trace("Trace Guard: {0} --------->", _name);

                    foreach (var callback in _entries)
                        callback();


                    _logger.Trace("End of trace guard {0} ---------", _name);
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // No cambie este código. Coloque el código de limpieza en el método "Dispose(bool disposing)".
            Dispose(true);
        }

        public void TraceException(Exception ex, bool add_stack_info = true)
        {
            Add(() => _logger.TraceException(ex, add_stack_info));
        }
    }
}
