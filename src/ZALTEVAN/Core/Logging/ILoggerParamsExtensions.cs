/*
 * Composite-format overloads for each severity. The text is formatted with string.Format before
 * the call, so the formatting work is done even when a wrapping logger later drops the message.
 */
namespace ZALTEVAN.Core.Logging
{
    public static class ILoggerParamsExtensions
    {
        public static void Debug(this ILogger logger, string sTexto, params object[] args)
        {
            // For example, ("#{0}: {1}", 2, "x") logs "#2: x". A placeholder index with no
            // matching argument makes string.Format throw.
            logger.Debug(string.Format(sTexto, args));
        }

        public static void Trace(this ILogger logger, string sTexto, params object[] args)
        {
            logger.Trace(string.Format(sTexto, args));
        }

        public static void Info(this ILogger logger, string sTexto, params object[] args)
        {
            logger.Info(string.Format(sTexto, args));
        }

        public static void Warning(this ILogger logger, string sTexto, params object[] args)
        {
            logger.Warning(string.Format(sTexto, args));
        }

        public static void Error(this ILogger logger, string sTexto, params object[] args)
        {
            logger.Error(string.Format(sTexto, args));
        }
    }
}
