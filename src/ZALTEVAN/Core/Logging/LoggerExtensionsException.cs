/*
 * Logs an exception as a Trace line with the base exception's message, then one Warning line per
 * exception in the chain, then, if asked, a Debug line with the base exception's stack trace.
 */
using System;

namespace ZALTEVAN.Core.Logging
{
    public static class LoggerExtensionsException
    {
        public static ILogger TraceException(this ILogger logger, Exception ex, bool add_stack_info_as_debug = true)
        {
            return TraceException(logger, ex, "Exception", add_stack_info_as_debug);
        }

        public static ILogger TraceException(this ILogger logger, Exception ex, string message, bool add_stack_info_as_debug = true)
        {
            // Returns the logger so calls can be chained. A null logger returns null and logs
            // nothing.
            if (logger == null) return null;
            logger.Trace($"{message}: {ex.GetBaseException().Message}");

            _DumpException(logger, ex, message, 0);
            if (add_stack_info_as_debug)
            {
                logger.Debug($"  {ex.GetBaseException().StackTrace}");
            }
            return logger;
        }

        public static void ToTrace(this Exception ex, ILogger logger)
        {
            logger.TraceException(ex);
        }

        public static void _DumpException(ILogger logger, Exception ex, string message, int deep)
        {
            if (ex == null) return;
            // The depth check stops recursion after six levels, so the numbered lines run from #1
            // to #6.
            if (deep > 5) return;
            deep++;
            // An AggregateException gets no line of its own. Its inners are dumped one level
            // deeper, so an aggregate at the top gives inner lines starting at #2.
            if (ex is AggregateException)
            {
                var agg = (AggregateException)ex;
                foreach (var inner_ex in agg.InnerExceptions)
                {
                    _DumpException(logger, inner_ex, message, deep);
                }
            }
            else
            {
                var ex_message = $"{ex.GetType().Name}::{ex.Message}";
                // Goes through the params overload and gives lines such as "#1:
                // InvalidOperationException::msg".
                logger.Warning("#{0}: {1}", deep, ex_message);
                _DumpException(logger, ex.InnerException, message, deep);
            }
        }
    }
}
