/*
 * Routes System.Diagnostics trace output into an ILogger at Trace severity. Write stores its text,
 * and the next WriteLine logs that stored text followed by its own message.
 */
using System.Diagnostics;

namespace ZALTEVAN.Core.Logging
{
    public class CustomTraceListener : TraceListener
    {
        private ILogger _logger;
        private string message_context = "";

        public CustomTraceListener(ILogger logger)
        {
            _logger = logger;
        }

        public override void Write(string message)
        {
            // Each Write replaces the stored text rather than appending to it, and WriteLine does
            // not clear it.
            message_context = message;
        }

        public override void WriteLine(string message)
        {
            _logger.Trace($"{message_context} {message}");
        }
    }
}
