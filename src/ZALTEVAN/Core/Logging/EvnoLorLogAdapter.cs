/*
 * Adapts a WelnoVia rotating-file tracer to the logger interfaces, writing into a fixed subfolder
 * of the common application data folder. Each log call passes two gates before reaching the
 * tracer: a source filter (_Func applied to _Source) and a level filter (_LogLevelFunc). The
 * options-based constructor makes the level filter reread options through a caller-supplied
 * function, throttled to a minimum interval when refresh is enabled. Loggers from CreateContext
 * and Create share the parent's tracer and filters but are marked as injected, so only the
 * instance that built the tracer disposes it.
 */
using WelnoVia;
using System;
using System.Diagnostics;
using System.IO;

namespace ZALTEVAN.Core.Logging
{
    /// <summary>
    /// Filled in by the caller's read function. Defaults: LogLevel is eSeveridadTrace.Trace,
    /// refresh is off, and the minimum refresh interval is 30 seconds.
    /// </summary>
    public class LogAdapterOptions
    {
        public int LogLevel { get; set; }

        public double OptionsRefreshMinIntervalSeconds { get; set; }
        public bool OptionsRefreshEnabled { get; set; }

        public LogAdapterOptions()
        {
            LogLevel = (int)eSeveridadTrace.Trace;
            OptionsRefreshEnabled = false;
            OptionsRefreshMinIntervalSeconds = 30;
        }
    }

    public class EvnoLorLogAdapter : MarshalByRefObject, IContextLogger, IDisposable
    {
        protected WelnoVia.zaltevanTracerToRotateFiles _Log;
        /// <summary>
        /// True when the tracer was passed in from outside, so Dispose leaves it open for its
        /// owner.
        /// </summary>
        protected bool _logInjected;

        public ILogger Log
        {
            get { return _Log; }
        }

        private readonly string DEFAULT_CATEGORY = "?";

        protected string _Category;
        protected int _Id;
        protected string _Correlation;
        protected int _IndentLevel;
        protected string _sIndent;
        protected string _sPrefix;

        private string _Source = "";
        /// <summary>
        /// Both filters let everything through until a constructor or Create replaces them.
        /// </summary>
        private Func<string, object, bool> _Func = (x, y) => true;
        private Func<int, bool> _LogLevelFunc = (x) => true;
        private LogAdapterOptions _options = new LogAdapterOptions();
        private Action<LogAdapterOptions> _read_options_fn = (opts) => { return; };
        /// <summary>
        /// Time of the last options read. It starts at construction, so the first refresh waits a
        /// full interval.
        /// </summary>
        private DateTime _lastRefreshUtc = DateTime.UtcNow;

        /// <summary>
        /// Fixed-level constructor. The tracer's own level comes from log_level, and _LogLevelFunc
        /// stays always true. The log folder is created if missing, and logs_filename is resolved
        /// inside it.
        /// </summary>
        public EvnoLorLogAdapter(string logs_filename, int log_level, bool show_milliseconds = true, int maxLogNum = 50, int logBytes = 10 * 1024 * 1024)
        {
            string apppath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Evolution\Logs");
            string filename = Path.Combine(apppath, logs_filename);

            if (!Directory.Exists(apppath))
            {
                Directory.CreateDirectory(apppath);
            }

            _Log = new WelnoVia.zaltevanTracerToRotateFiles(filename, logBytes, maxLogNum);
            _Log.m_dLevel = log_level;
            _Log.m_bShowMilliseconds = show_milliseconds;
            _Category = DEFAULT_CATEGORY;
            _Id = -1;
            _Correlation = "";
            _IndentLevel = 0;
            _sIndent = "".PadLeft(_IndentLevel * 3, ' ');
            _sPrefix = _sIndent + _Correlation;
            _logInjected = false;
        }

        public EvnoLorLogAdapter(string logs_filename, Action<LogAdapterOptions> read_options_fn, bool show_milliseconds = true, int maxLogNum = 50, int logBytes = 10 * 1024 * 1024)
        {
            string apppath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Evolution\Logs");
            string filename = Path.Combine(apppath, logs_filename);

            if (!Directory.Exists(apppath))
            {
                Directory.CreateDirectory(apppath);
            }

            _Log = new WelnoVia.zaltevanTracerToRotateFiles(filename, logBytes, maxLogNum);
            // The tracer's own level is fixed at Debug here, while _LogLevelFunc compares each
            // call's severity with _options.LogLevel.
            _Log.m_dLevel = (int)eSeveridadTrace.Debug;
            _Log.m_bShowMilliseconds = show_milliseconds;
            _Category = DEFAULT_CATEGORY;
            _Id = -1;
            _Correlation = "";
            _IndentLevel = 0;
            _sIndent = "".PadLeft(_IndentLevel * 3, ' ');
            _sPrefix = _sIndent + _Correlation;
            _logInjected = false;

            _read_options_fn = read_options_fn;
            // Options are read once right away, so the very first log call already uses them.
            _read_options_fn(_options);
            // Each log call may first refresh the options, then passes when the severity value is
            // at least LogLevel.
            _LogLevelFunc = (l) =>
            {
                RefreshOptions();
                return l >= _options.LogLevel;
            };
        }

        /// <summary>
        /// Rereads options at most once per interval. With 30 seconds, a call 10 seconds after the
        /// last read returns early, while one 31 seconds after reads again and restarts the timer.
        /// If a read sets OptionsRefreshEnabled to false, no later call reads again.
        /// </summary>
        protected void RefreshOptions()
        {
            if (!_options.OptionsRefreshEnabled)
            {
                return;
            }
            var before = DateTime.UtcNow;
            var last = _lastRefreshUtc;
            var diff = before - last;
            var min_diff = TimeSpan.FromSeconds(_options.OptionsRefreshMinIntervalSeconds);
            if (diff < min_diff)
            {
                return;
            }
            _lastRefreshUtc = before;
            _read_options_fn(_options);
        }

        /// <summary>
        /// Context constructor: it takes an existing tracer and touches no files. A null or empty
        /// correlation gives no tag; any other value c gives "[c] ".
        /// </summary>
        public EvnoLorLogAdapter(WelnoVia.zaltevanTracerToRotateFiles log, string category, int id, string correlation, int indentLevel)
        {
            _Category = category;
            _Id = id;
            _Correlation = (string.IsNullOrEmpty(correlation)) ? "" : $"[{correlation}] ";
            _IndentLevel = indentLevel;
            _sIndent = "".PadLeft(_IndentLevel * 3, ' ');
            _sPrefix = _sIndent + _Correlation;
            _Log = log;
            _logInjected = true;
        }

        /// <summary>
        /// Used by Create and CreateContext so a derived logger keeps the source filter; they hand
        /// on the level filter too.
        /// </summary>
        private EvnoLorLogAdapter(WelnoVia.zaltevanTracerToRotateFiles log, string category, int id, string correlation, int indentLevel, string source, Func<string, object, bool> func)
            : this(log, category, id, correlation, indentLevel)
        {
            _Source = source;
            _Func = func;
        }

        public ILogger Create(string source, Func<string, object, bool> func)
        {
            // The new logger starts with an empty correlation, then the initializer copies the
            // parent's tag, prefix and level filter. It keeps the parent's category, id and indent
            // but filters on the new source and func.
            return new EvnoLorLogAdapter(_Log, _Category, _Id, "", _IndentLevel, source, func) { _Correlation = _Correlation, _sPrefix = _sPrefix, _LogLevelFunc = _LogLevelFunc };
        }

        public void Trace(string sTexto)
        {
            // Checks run in order: tracer not null, then the source filter, then the level filter,
            // which may trigger an options refresh.
            if (_Log != null && _Func(_Source, null) && _LogLevelFunc((int)eSeveridadTrace.Trace)) _Log.Trace($"{_sPrefix}{sTexto}", _Category, _Id);
        }

        public void Debug(string sTexto)
        {
            if (_Log != null && _Func(_Source, null) && _LogLevelFunc((int)eSeveridadTrace.Debug)) _Log.Debug($"{_sPrefix}{sTexto}", _Category, _Id);
        }

        public void Error(string sTexto)
        {
            if (_Log != null && _Func(_Source, null) && _LogLevelFunc((int)eSeveridadTrace.Error)) _Log.Error($"{_sPrefix}{sTexto}", _Category, _Id);
        }

        public void Info(string sTexto)
        {
            if (_Log != null && _Func(_Source, null) && _LogLevelFunc((int)eSeveridadTrace.Info)) _Log.Info($"{_sPrefix}{sTexto}", _Category, _Id);
        }

        public void Warning(string sTexto)
        {
            if (_Log != null && _Func(_Source, null) && _LogLevelFunc((int)eSeveridadTrace.Warning)) _Log.Warning($"{_sPrefix}{sTexto}", _Category, _Id);
        }

        public void Dispose()
        {
            // Only the instance that created the tracer disposes it. Children sharing that tracer
            // leave it open.
            if (_Log != null && !_logInjected) _Log.Dispose();
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        public IContextLogger CreateContext(string category, int id, string correlation, bool tab = true)
        {
            int indentLevel = tab ? _IndentLevel + 1 : _IndentLevel;
            // The "?" root category is replaced rather than prefixed: root plus "Db" gives "Db",
            // and "Db" plus "Sql" gives "Db.Sql".
            var mix_category = (_Category == DEFAULT_CATEGORY) ? category : $"{_Category}.{category}";
            return new EvnoLorLogAdapter(_Log, mix_category, id, correlation, indentLevel, _Source, _Func) { _LogLevelFunc = _LogLevelFunc };
        }

        /// <summary>
        /// Pads to one less than the next multiple of 16: length 5 gives 15, length 15 stays 15,
        /// and length 16 gives 31.
        /// </summary>
        private string TabCategory(string category)
        {
            var col_size = 16;
            var extra_padding = col_size - 1 - (category.Length % col_size);
            return category.PadRight(category.Length + extra_padding);
        }
    }
}
