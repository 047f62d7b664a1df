using System;
using System.Collections.Generic;
using System.IO;
using Evolution.Platform.Text;
using WelnoVia;
using ZALTEVAN.Core;
using ZALTEVAN.Core.Logging;
using ZALTEVAN.Core.Logging.Extensions;
using Xunit;

namespace WelnoVia.Tests
{
    /// <summary>Test helper: records each call as "Level category: text".</summary>
    public class RecordingLogger : IContextLogger
    {
        /// <summary>
        /// Every context created from this logger appends to this same list, so a test reads the
        /// root's and all children's entries in call order.
        /// </summary>
        public readonly List<string> Lines;
        private readonly string _category;

        /// <summary>
        /// The root category is "?", which the expected strings in these tests rely on.
        /// </summary>
        public RecordingLogger() : this(new List<string>(), "?") { }
        private RecordingLogger(List<string> lines, string category) { Lines = lines; _category = category; }

        public void Trace(string sTexto) { Lines.Add("Trace " + _category + ": " + sTexto); }
        public void Debug(string sTexto) { Lines.Add("Debug " + _category + ": " + sTexto); }
        public void Error(string sTexto) { Lines.Add("Error " + _category + ": " + sTexto); }
        public void Info(string sTexto) { Lines.Add("Info " + _category + ": " + sTexto); }
        public void Warning(string sTexto) { Lines.Add("Warning " + _category + ": " + sTexto); }
        /// <summary>
        /// The id, correlation and tab arguments are dropped; only the category reaches the
        /// recorded text.
        /// </summary>
        public IContextLogger CreateContext(string category, int id = 0, string correlation = "", bool tab = false)
        {
            return new RecordingLogger(Lines, category);
        }
    }

    public class LoggingTests
    {
        /// <summary>Test helper: what the action writes to the console.</summary>
        internal static string CaptureConsole(Action action)
        {
            var console = new StringWriter();
            // Console.SetOut is process-wide, so the finally below restores standard output even
            // when the action throws.
            Console.SetOut(console);
            try { action(); }
            finally { Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true }); }
            return console.ToString();
        }

        [Fact]
        public void ConsoleLoggerFiltersByLevelAndNamesItsContexts()
        {
            string shown = CaptureConsole(() =>
            {
                // With level 2 the Debug and Trace lines must not appear, while Info, Warning and
                // Error must.
                var logger = new ConsoleLogger(2);
                logger.Debug("hidden debug");
                logger.Trace("hidden trace");
                logger.Info("root info");
                var child = logger.CreateContext("Db", 7, "corr");
                child.Warning("child warning");
                child.Error("child error");
                logger.CreateContext("Cache", 8, "other").Info("sibling info");
            });
            Assert.DoesNotContain("hidden", shown);
            // The root header carries id -1; a child's name is prefixed by its parent's category
            // ("?.Db"), and its correlation is indented inside the brackets.
            Assert.Contains("? [-1] [", shown);
            Assert.Contains("Info: [] root info", shown);
            Assert.Contains("?.Db [7] [", shown);
            Assert.Contains("Warning: [   [corr] ] child warning", shown);
            Assert.Contains("Error: [   [corr] ] child error", shown);
            Assert.Contains("Info: [   [other] ] sibling info", shown);
        }

        [Fact]
        public void LoggerHubFansOutToEveryLoggerAndTheirContexts()
        {
            var first = new RecordingLogger();
            var second = new RecordingLogger();
            ILoggerHub hub = new LoggerHub(first).AndThen(second);
            hub.Info("both");
            hub.CreateContext("Ctx", 1, "").Error("in context");
            // The context's entry lands in the same list because RecordingLogger contexts share
            // Lines.
            Assert.Equal(new[] { "Info ?: both", "Error Ctx: in context" }, first.Lines);
            Assert.Equal(first.Lines, second.Lines);
        }

        [Fact]
        public void FactoryLoggersCarryTheirName()
        {
            var sink = new RecordingLogger();
            var factory = new DefaultLoggerFactory(sink);
            factory.Create("Named").Info("by name");
            // Create<T> must use the type's short name, not its namespace-qualified name.
            factory.Create<LoggingTests>().Warning("by type");
            Assert.Equal(new[] { "Info Named: by name", "Warning LoggingTests: by type" }, sink.Lines);
        }

        [Fact]
        public void MaybeThresholdAndSafeLoggersGateTheirCalls()
        {
            var sink = new RecordingLogger();
            bool on = false;
            // The predicate is read on each call: "off" is dropped, and "on" is kept after the
            // flag flips.
            var maybe = sink.Maybe(() => on);
            maybe.Error("off");
            on = true;
            maybe.Debug("on");

            var level = new LevelSource();
            var threshold = sink.Threshold(level);
            // Before any level is pushed nothing is filtered; after Warning is pushed, Info is
            // dropped and Error is kept.
            threshold.Debug("before any level");
            level.Push((int)eSeveridadTrace.Warning);
            threshold.Info("below warning");
            threshold.Error("above warning");

            ((ILogger)null).Safe().Error("no logger");
            ((IContextLogger)null).Safe().Error("no context logger");
            // The two null loggers above must neither throw nor record; on a real logger, Safe
            // passes calls and contexts through.
            sink.Safe().Trace("safe");
            sink.Safe().CreateContext("Hijo", 5, "k").Info("child");
            Assert.Equal(new[] { "Debug ?: on", "Debug ?: before any level", "Error ?: above warning", "Trace ?: safe", "Info Hijo: child" }, sink.Lines);
        }

        [Fact]
        public void GuardWritesItsEntriesOnlyWhenTheActionFails()
        {
            var sink = new RecordingLogger();
            // A guard whose action completes writes nothing.
            sink.WithGuard("ok", g => g.Info("kept back"));
            Assert.Empty(sink.Lines);

            Assert.Throws<InvalidOperationException>(() =>
                sink.WithGuard("failing", g => { g.Info("step one"); throw new InvalidOperationException("boom"); }));
            // On failure the exception is rethrown, and the entries are written between an opening
            // and a closing trace: buffered entries numbered from #0, then the exception as a
            // warning.
            Assert.Equal("Trace failing: Trace Guard: failing --------->", sink.Lines[0]);
            Assert.Equal("Info failing: #0: step one", sink.Lines[1]);
            Assert.Equal("Warning failing: #1-1: InvalidOperationException::boom", sink.Lines[2]);
            Assert.Equal("Trace failing: End of trace guard failing ---------", sink.Lines[sink.Lines.Count - 1]);
        }

        [Fact]
        public void TraceListenerAndExceptionHelpersWriteThroughTheLogger()
        {
            var sink = new RecordingLogger();
            var listener = new CustomTraceListener(sink);
            // Trace.Listeners is global; removing the listener in finally keeps it from seeing
            // other tests' traces.
            System.Diagnostics.Trace.Listeners.Add(listener);
            try { System.Diagnostics.Trace.WriteLine("bridged", "Cat"); }
            finally { System.Diagnostics.Trace.Listeners.Remove(listener); }

            var root = new IOException("disk");
            var ex = new AggregateException(new InvalidOperationException("outer", root));
            sink.TraceException(ex, false);
            // GetOriginalException must reach the deepest inner exception through both the
            // aggregate and the wrapper.
            Assert.Same(root, ex.GetOriginalException());
            // The bridged line starts with a space before the category. The AggregateException
            // gets no warning line of its own; only the inner chain is listed.
            Assert.Equal(new[] { "Trace ?:  Cat: bridged", "Trace ?: Exception: outer",
                "Warning ?: #2: InvalidOperationException::outer", "Warning ?: #3: IOException::disk" }, sink.Lines);
        }

        [Fact]
        public void PrintReportDumpsTheObject()
        {
            string report = new { Name = "x", Items = new[] { 1, 2 } }.PrintReport();
            Assert.Contains("Name = \"x\"", report);
            Assert.Contains("Items = [ 1, 2 ]", report);
        }

        [Fact]
        public void FileAdapterWritesItsLogFile()
        {
            // A fresh GUID name keeps the file from holding output of an earlier run.
            string name = Guid.NewGuid() + ".log";
            using (var adapter = new EvnoLorLogAdapter(name, (int)eSeveridadTrace.Info))
            {
                adapter.Debug("not written");
                adapter.CreateContext("Svc", 3, "c1").Info("written");
            }
            string file = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Evolution\Logs"), name);
            string text = File.ReadAllText(file);
            Assert.DoesNotContain("not written", text);
            // The context id is zero-padded to five digits, so 3 becomes "00003".
            Assert.Contains("Svc[00003]", text);
            Assert.Contains("]>    [c1] written", text);

            // A context of an adapter built with the options callback keeps its level.
            string optioned = Guid.NewGuid() + ".log";
            // A context must apply the level set through the options callback; Info is below
            // Warning and must be dropped.
            using (var adapter = new EvnoLorLogAdapter(optioned, o => o.LogLevel = (int)eSeveridadTrace.Warning))
            {
                IContextLogger context = adapter.CreateContext("Svc", 3, "c1");
                context.Info("below the level");
                context.Warning("at the level");
            }
            text = File.ReadAllText(Path.Combine(Path.GetDirectoryName(file), optioned));
            Assert.DoesNotContain("below the level", text);
            Assert.Contains("at the level", text);
        }

        private class LevelSource : IObservable<int>
        {
            private IObserver<int> _observer;
            /// <summary>
            /// Subscribe returns null because the test never unsubscribes. Push needs Threshold to
            /// have subscribed when it was created, or _observer is null.
            /// </summary>
            public IDisposable Subscribe(IObserver<int> observer) { _observer = observer; return null; }
            public void Push(int level) { _observer.OnNext(level); }
        }
    }
}
