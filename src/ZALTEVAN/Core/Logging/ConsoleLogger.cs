/*
 * Writes log lines to the console in one colour per severity, filtered by a numeric trace level.
 * Debug prints only at level 0 or below, Trace at 1 or below, Info at 2 or below, Warning at 3 or
 * below, and Error always prints. Each line carries the time, category, id, managed thread id and
 * a prefix made of indentation plus a correlation tag. CreateContext derives a child logger that
 * keeps the parent's trace level, extends the category with a dot and, when tab is true, indents
 * one step further.
 */
using System;
using System.Security.Cryptography;
using System.Threading;

namespace ZALTEVAN.Core.Logging
{
    public class ConsoleLogger : MarshalByRefObject, IContextLogger
    {
        protected string _Category;
        protected int _Id;
        protected string _Correlation;
        protected int _IndentLevel;
        protected string _sIndent;
        protected string _sPrefix;

        /// <summary>
        /// Compared at the top of each severity method. Higher values silence more severities, and
        /// any value of 0 or below lets all of them through.
        /// </summary>
        private int _traceLevel;

        public ConsoleLogger() : this(0) { }

        public ConsoleLogger(int traceLevel)
        {
            _traceLevel = traceLevel;
            _Category = "?";
            _Id = -1;
            _Correlation = "";
            _IndentLevel = 0;
            // The root logger has indent level 0 and an empty correlation, so its prefix is empty.
            _sIndent = "".PadLeft(_IndentLevel * 3, ' ');
            _sPrefix = _sIndent + _Correlation;
        }

        private ConsoleLogger(int traceLevel, string category, int id, string correlation, int indentLevel)
        {
            _traceLevel = traceLevel;
            _Category = category;
            _Id = id;
            // Correlation is always wrapped as "[x] ", even when it is empty, so an empty
            // correlation gives "[] ".
            _Correlation = $"[{correlation}] ";
            _IndentLevel = indentLevel;
            // Three spaces per level: indent level 2 gives six spaces.
            _sIndent = "".PadLeft(_IndentLevel * 3, ' ');
            _sPrefix = _sIndent + _Correlation;
        }

        public void Trace(string sTexto)
        {
            if (_traceLevel > 1) return;
            // The previous foreground colour is saved here and restored after the line is written.
            ConsoleColor origColor = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.Cyan;
            Console.WriteLine(string.Format("{0} {1} [{2}] [{3}] Trace: [{4}] {5}", DateTime.Now, _Category, _Id, Thread.CurrentThread.ManagedThreadId, _sPrefix, sTexto));
            Console.ForegroundColor = origColor;
        }

        public void Debug(string sTexto)
        {
            if (_traceLevel > 0) return;
            ConsoleColor origColor = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.Gray;
            Console.WriteLine(string.Format("{0} {1} [{2}] [{3}] Debug: [{4}] {5}", DateTime.Now, _Category, _Id, Thread.CurrentThread.ManagedThreadId, _sPrefix, sTexto));
            Console.ForegroundColor = origColor;
        }

        public void Error(string sTexto)
        {
            ConsoleColor origColor = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine(string.Format("{0} {1} [{2}] [{3}] Error: [{4}] {5}", DateTime.Now, _Category, _Id, Thread.CurrentThread.ManagedThreadId, _sPrefix, sTexto));
            Console.ForegroundColor = origColor;
        }

        public void Info(string sTexto)
        {
            if (_traceLevel > 2) return;
            ConsoleColor origColor = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine(string.Format("{0} {1} [{2}] [{3}] Info: [{4}] {5}", DateTime.Now, _Category, _Id, Thread.CurrentThread.ManagedThreadId, _sPrefix, sTexto));
            Console.ForegroundColor = origColor;
        }

        public void Warning(string sTexto)
        {
            if (_traceLevel > 3) return;
            ConsoleColor origColor = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine(string.Format("{0} {1} [{2}] [{3}] Warning: [{4}] {5}", DateTime.Now, _Category, _Id, Thread.CurrentThread.ManagedThreadId, _sPrefix, sTexto));
            Console.ForegroundColor = origColor;
        }

        /// <summary>
        /// Returning null gives this remoted object an infinite lease, so it is not collected while
        /// remote callers still hold it.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public IContextLogger CreateContext(string category, int id, string correlation, bool tab = true)
        {
            int indentLevel = tab ? _IndentLevel + 1 : _IndentLevel;
            // The category grows with a dot, so root "?" plus child "Db" gives "?.Db". The id and
            // correlation come only from the arguments.
            return new ConsoleLogger(_traceLevel, _Category + '.' + category, id, correlation, indentLevel);
        }
    }
}
