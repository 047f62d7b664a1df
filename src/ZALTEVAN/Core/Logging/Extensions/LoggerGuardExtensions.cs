/*
 * Runs a callback inside a LoggerGuard so that its buffered log lines are written only when the
 * callback throws. On success, Discard empties the guard before the using block disposes it. On
 * failure, the exception and stack trace are buffered and then flushed by Dispose as the exception
 * leaves the using block.
 */
using System;

namespace ZALTEVAN.Core.Logging.Extensions
{
    public static class LoggerGuardExtensions
    {
        /// <summary>
        /// The returned guard writes nothing until the caller disposes it.
        /// </summary>
        public static ILoggerGuard CreateGuard(this ILogger logger, string name)
        {
            return new LoggerGuard(logger:logger, name: name);
        }

        public static T WithGuard<T>(this ILogger logger, string name, Func<ILoggerGuard, T> func)
        {
            using (LoggerGuard lg = new LoggerGuard(logger:logger, name: name))
            {
                try
                {
                    T t = func(lg);
                    lg.Discard();
                    return t;
                }
                catch (Exception ex)
                {
                    lg.DumpException(ex);
                    lg.Trace($"    {ex.StackTrace}");

                    throw;
                }
            }
        }

        public static void WithGuard(this ILogger logger, string name, Action<ILoggerGuard> func, bool and_throw=true)
        {
            using (LoggerGuard lg = new LoggerGuard(logger:logger, name: name))
            {
                try
                {
                    func(lg);
                    lg.Discard();
                }
                catch (Exception ex)
                {
                    lg.DumpException(ex);
                    lg.Trace($"    {ex.StackTrace}");
                    // With and_throw false, the exception is logged and swallowed, and the method
                    // returns normally.
                    if (and_throw)
                    {
                        throw;
                    }
                }
            }
        }


    }
}
