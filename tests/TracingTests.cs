/*
 * Tests the zaltevanTracer facade with console, file, rotating-file and event-log outputs, along
 * with zaltevanTracerContainer. Tracers added with addTracer are global, so the assembly attribute
 * turns off parallel runs for the whole test assembly, and Dispose removes every tracer after each
 * test. Checks read back the written files, console text captured through
 * LoggingTests.CaptureConsole, or the event-log files kept under _dir.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using WelnoVia;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WelnoVia.Tests
{
    public class TracingTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test writes into its own GUID-named
        /// directory.
        /// </summary>
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        public void Dispose()
        {
            zaltevanTracer.removeAllTracers();
        }

        [Fact]
        public void GlobalTracerWritesEachOutputAtItsLevelWithIndentation()
        {
            string log = Path.Combine(_dir, "global.log");
            string shown = LoggingTests.CaptureConsole(() =>
            {
                // The console tracer is set to Warning and the file tracer to Trace. Debug reaches
                // neither, and Info reaches only the file.
                zaltevanTracer.addTracer(new zaltevanTracerToConsole { m_dLevel = zaltevanTracesLevel.Warning });
                zaltevanTracer.addTracer(new zaltevanTracerToFile(log) { m_dLevel = zaltevanTracesLevel.Trace });

                zaltevanTracer.Debug("debug line");
                // The category is written with the number padded to five digits, as in
                // "Cat[00042]".
                zaltevanTracer.Trace("trace line", "Cat", 42);
                // indentAll puts a tab before the Info text; unindentAll removes it before the
                // Warning.
                zaltevanTracer.indentAll();
                zaltevanTracer.Info("info line");
                zaltevanTracer.unindentAll();
                zaltevanTracer.Warning("warning line");
                zaltevanTracer.Error("error line");
                // Once every tracer is removed, the next Error reaches neither output.
                zaltevanTracer.removeAllTracers();
                zaltevanTracer.Error("after removal");
            });

            string text = File.ReadAllText(log);
            Assert.DoesNotContain("debug line", text);
            Assert.Contains("Cat[00042]", text);
            Assert.Contains("]> \tinfo line", text);
            // Lines without a category show "?[000-1]", which is -1 padded to five characters. The
            // Warning and Error lines carry the level numbers 02 and 01.
            Assert.Contains(" 02 ?[000-1]", text);
            Assert.Contains(" 01 ?[000-1]", text);
            Assert.DoesNotContain("after removal", text);
            Assert.DoesNotContain("info line", shown);
            Assert.Contains("warning line", shown);
            Assert.Contains("error line", shown);
            Assert.DoesNotContain("after removal", shown);
        }

        [Fact]
        public void TwoAsyncFileTracersWriteTheirOwnFiles()
        {
            string first = Path.Combine(_dir, "a.log"), second = Path.Combine(_dir, "b.log");
            var a = new zaltevanTracerToFile(first);
            var b = new zaltevanTracerToFile(second);
            a.Info("to a");
            b.Info("to b");
            // Each file must hold its own line once Dispose has returned, so Dispose must leave
            // the asynchronous tracer's lines in its file.
            a.Dispose();
            b.Dispose();
            Assert.Contains("to a", File.ReadAllText(first));
            Assert.DoesNotContain("to a", File.ReadAllText(second));
            Assert.Contains("to b", File.ReadAllText(second));
        }

        [Fact]
        public void AProgramLeavingItsAsyncFileTracerEndsPromptlyWithItsLastLineWritten()
        {
            // The built program adds an asynchronous file tracer, writes one line and ends without
            // removing the tracer. It must exit within 10 s with code 0, and the log must hold
            // that line.
            string program = Path.Combine(_dir, "Program.cs"), log = Path.Combine(_dir, "exit.log");
            File.WriteAllText(program, "class Program { static void Main() { WelnoVia.zaltevanTracer.addTracer(new WelnoVia.zaltevanTracerToFile(@\"" + log
                + "\")); WelnoVia.zaltevanTracer.Info(\"last line\"); } }");
            string library = typeof(zaltevanTracer).Assembly.Location;
            // The program is compiled next to the library so that it can load it when run.
            Process.Start("mcs", "-r:\"" + library + "\" -out:\"" + Path.Combine(Path.GetDirectoryName(library), "ExitProgram.exe") + "\" \"" + program + "\"").WaitForExit();
            using (Process run = Process.Start("mono", "\"" + Path.Combine(Path.GetDirectoryName(library), "ExitProgram.exe") + "\""))
            {
                Assert.True(run.WaitForExit(10000));
                Assert.Equal(0, run.ExitCode);
            }
            Assert.Contains("last line", File.ReadAllText(log));
        }

        [Fact]
        public void RotatingTracerRotatesAtItsLimitAndKeepsItsFileCount()
        {
            string log = Path.Combine(_dir, "r.log");
            // Writing is synchronous and unbuffered, the limit is 300 and at most three files are
            // kept. Twenty lines end as r.log plus two numbered files, with the newest line in
            // r.log.
            var tracer = new zaltevanTracerToRotateFiles(log, 300, 3) { m_bAsync = false, m_bufferSize = 0 };
            for (int i = 0; i < 20; i++)
                tracer.Info("line " + i);
            tracer.Dispose();
            Assert.Equal(new[] { "r.log", "r.log01.log", "r.log02.log" }, Directory.GetFiles(_dir).Select(Path.GetFileName).OrderBy(f => f));
            Assert.Contains("line 19", File.ReadAllText(log));
        }

        [Fact]
        public void EventLogTracerWritesOnlyErrorsByDefault()
        {
            // Setting MONO_EVENTLOG_TYPE to local with _dir makes Mono keep event-log entries as
            // files under that directory, which the test then reads.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + _dir);
            zaltevanTracer.addTracer(new zaltevanTracerToEventLog("TracingTests"));
            zaltevanTracer.Warning("warning not logged");
            zaltevanTracer.Error("error logged");
            zaltevanTracer.removeAllTracers();
            string entries = string.Join("\n", Directory.GetFiles(_dir, "*", SearchOption.AllDirectories).Select(File.ReadAllText));
            Assert.Contains("error logged", entries);
            Assert.DoesNotContain("warning not logged", entries);
        }

        [Fact]
        public void ObjectsTraceUnderTheirTypeAndExceptionsAsErrors()
        {
            string log = Path.Combine(_dir, "objects.log");
            // Constructing a zaltevanXML and a zaltevanException writes trace lines of their own.
            // The XML object's lines carry its type name, its m_id padded to five digits and each
            // key as "<Key> = Value". The exception's line carries level 01 and the outer and
            // inner messages joined by a colon.
            zaltevanTracer.addTracer(new zaltevanTracerToFile(log) { m_bAsync = false });
            string file = Path.Combine(_dir, "settings.xml");
            File.WriteAllText(file, "<Config><Key>Value</Key></Config>");
            var settings = new zaltevanXML(file);
            var ex = new zaltevanException("wrapped", new InvalidOperationException("never thrown"));
            zaltevanTracer.removeAllTracers();
            string text = File.ReadAllText(log);
            Assert.Contains(" 00 zaltevanXML.?[" + settings.m_id.ToString().PadLeft(5, '0') + "]", text);
            Assert.Contains("<Key> = Value", text);
            Assert.Contains(" 01 ?[000-1] [", text);
            Assert.Contains("wrapped:never thrown", text);
        }

        [Fact]
        public void TracersOutliveACollectedTracerInstanceAndGapsInTheContainer()
        {
            string log = Path.Combine(_dir, "kept.log");
            zaltevanTracer.addTracer(new zaltevanTracerToFile(log) { m_bAsync = false });
            // Ten tracer instances are created and dropped before a forced collection, and tracing
            // through the static facade must still reach the file afterwards.
            for (int i = 0; i < 10; i++) new zaltevanTracer().GetLogger();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            zaltevanTracer.Info("after a collection");
            zaltevanTracer.removeAllTracers();
            Assert.Contains("after a collection", File.ReadAllText(log));

            var container = new zaltevanTracerContainer();
            // Filling slot 2 directly leaves slots 0 and 1 empty, and indentAll must cope with
            // those gaps. ValidFileTracer is expected to answer false for the log even though slot
            // 2 writes to it, and addTracer returns 3, the slot after the highest one in use.
            container[2] = new zaltevanTracerToFile(log) { m_bAsync = false };
            container.indentAll();
            Assert.False(container.ValidFileTracer(log));
            Assert.Equal(3, container.addTracer(new zaltevanTracerToConsole()));
            container.removeAllTracers();
        }
    }
}
