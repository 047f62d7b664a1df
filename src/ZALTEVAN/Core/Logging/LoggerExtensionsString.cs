/*
 * Lets a string log itself at a chosen severity: "text".Info(logger) forwards the text, and the
 * overloads with message log "message: text". A null logger is tolerated and the call simply does
 * nothing, so call sites can pass an optional logger without checking it.
 */
namespace ZALTEVAN.Core.Logging
{
    public static class LoggerExtensionsString
    {
        // single string

        public static void Debug(this string str, ILogger logger)
        {
            if (logger == null) return;
            logger.Debug(str);
        }

        public static void Debug(this string str, ILogger logger, string message)
        {
            if (logger == null) return;
            // For message "Loaded" and str "42 rows", the logged line is "Loaded: 42 rows".
            logger.Debug($"{message}: {str}");
        }

        public static void Trace(this string str, ILogger logger)
        {
            if (logger == null) return;
            logger.Trace(str);
        }

        public static void Trace(this string str, ILogger logger, string message)
        {
            if (logger == null) return;
            logger.Trace($"{message}: {str}");
        }

        public static void Info(this string str, ILogger logger)
        {
            if (logger == null) return;
            logger.Info(str);
        }

        public static void Info(this string str, ILogger logger, string message)
        {
            if (logger == null) return;
            logger.Info($"{message}: {str}");
        }

        public static void Warning(this string str, ILogger logger)
        {
            if (logger == null) return;
            logger.Warning(str);
        }

        public static void Warning(this string str, ILogger logger, string message)
        {
            if (logger == null) return;
            logger.Warning($"{message}: {str}");
        }

        public static void Error(this string str, ILogger logger)
        {
            if (logger == null) return;
            logger.Error(str);
        }

        public static void Error(this string str, ILogger logger, string message)
        {
            if (logger == null) return;
            logger.Error($"{message}: {str}");
        }
    }
}
