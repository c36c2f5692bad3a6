/*
 * Resets every NLog rule in the current configuration to log only the given level and those above
 * it, then applies this to loggers already created.
 */
using NLog;
using NLog.Config;

namespace jalroTix
{
    public static class LoggingHelper
    {
        public static void ReconfigureLogLevel(LogLevel level)
        {
            if (LogManager.Configuration != null)
            {
                foreach (LoggingRule rule in LogManager.Configuration.LoggingRules)
                {
                    foreach (LogLevel levelI in LogLevel.AllLevels)
                    {
                        // First pass turns off Trace through Fatal, so no earlier setting
                        // survives.
                        if (levelI >= LogLevel.Trace && levelI <= LogLevel.Fatal)
                            rule.DisableLoggingForLevel(levelI);
                    }
                    foreach (LogLevel levelI in LogLevel.AllLevels)
                    {
                        // For example, Warn enables Warn, Error and Fatal, while Off enables
                        // nothing.
                        if (levelI >= level && levelI <= LogLevel.Fatal)
                            rule.EnableLoggingForLevel(levelI);
                    }
                }

                LogManager.ReconfigExistingLoggers();
            }
        }
    }
}
