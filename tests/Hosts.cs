using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace WelnoVia.Tests
{
    /// <summary>Test helper: a server process started on 127.0.0.1 for one test, killed on Dispose.</summary>
    public sealed class Host : IDisposable
    {
        public readonly int Port;
        public readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        private readonly Process _process;
        private readonly StringBuilder _output = new StringBuilder();

        /// <summary>Starts a program; {port} and {dir} in the arguments stand for this host's port and folder.</summary>
        public Host(string program, string arguments, int port = 0)
        {
            Port = port == 0 ? FreePort() : port;
            _process = Process.Start(new ProcessStartInfo(program, arguments.Replace("{port}", Port.ToString()).Replace("{dir}", Dir))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            _process.OutputDataReceived += (s, e) => { lock (_output) _output.AppendLine(e.Data); };
            _process.ErrorDataReceived += (s, e) => { };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            for (int i = 0; i < 200; i++)
            {
                try { using (new TcpClient("127.0.0.1", Port)) return; }
                catch (SocketException) { Thread.Sleep(100); }
            }
            Dispose();
            throw new InvalidOperationException(program + " did not listen on " + Port);
        }

        /// <summary>A stand-in of stubs/ (built beside the tests), run under Mono.</summary>
        public static Host Stub(string name, string arguments)
        {
            return new Host("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name + ".exe") + "\" " + arguments);
        }

        /// <summary>Waits up to 5 s for the host to print a line holding the text.</summary>
        public bool Said(string text)
        {
            for (int i = 0; i < 50; i++, Thread.Sleep(100))
                lock (_output)
                    if (_output.ToString().Contains(text)) return true;
            return false;
        }

        /// <summary>Debian's python3-aiosmtpd, keeping each mail it receives in {dir}/mail/new.</summary>
        public static Host Smtp(int port = 0)
        {
            return new Host("/usr/bin/python3", "-m aiosmtpd -n -l 127.0.0.1:{port} -c aiosmtpd.handlers.Mailbox {dir}/mail", port);
        }

        /// <summary>Sends the host a signal, such as STOP or CONT.</summary>
        public void Signal(string name)
        {
            Process.Start("kill", "-" + name + " " + _process.Id).WaitForExit();
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            try { _process.Kill(); _process.WaitForExit(5000); } catch (InvalidOperationException) { }
        }
    }
}
