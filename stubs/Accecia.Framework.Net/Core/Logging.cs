// Stand-in for the in-house Accecia framework: logging over NLog (Accecia.Framework.Net.Core.Logging).
using NLog;
using NLog.Config;
using NLog.Targets;

namespace Accecia.Framework.Net.Core.Logging
{
    public interface IAppLogger
    {
        void Debug(string message);
        void Info(string message);
        void Warn(string message);
        void Error(Exception? ex, string message);
        void Fatal(Exception? ex, string message);
    }

    public interface IAppLogger<T> : IAppLogger
    {
    }

    /// <summary>An IAppLogger writing to the NLog logger of the given name.</summary>
    public class NLogAdapter(string name) : IAppLogger
    {
        private readonly Logger _log = LogManager.GetLogger(name);

        public void Debug(string message) => _log.Debug(message);
        public void Info(string message) => _log.Info(message);
        public void Warn(string message) => _log.Warn(message);
        public void Error(Exception? ex, string message) => _log.Error(ex, message);
        public void Fatal(Exception? ex, string message) => _log.Fatal(ex, message);
    }

    /// <summary>A logger named after T.</summary>
    public class AppLogger<T>() : NLogAdapter(typeof(T).FullName ?? typeof(T).Name), IAppLogger<T>
    {
    }

    public record LogRule(string LoggerNamePattern, NLog.LogLevel MinLevel);

    public static class NLogConfigurationBuilder
    {
        /// <summary>A file target under the user's local application data, named after the application, plus the console.</summary>
        public static LoggingConfiguration CreateConfig(string appName, List<LogRule> rules)
        {
            var config = new LoggingConfiguration();
            var file = new FileTarget("file")
            {
                FileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), appName, "logs", "${shortdate}.log"),
                Layout = "${longdate} ${level:uppercase=true} ${logger} ${message} ${exception:format=tostring}"
            };
            var console = new ConsoleTarget("console");
            foreach (var rule in rules)
            {
                config.AddRule(rule.MinLevel, NLog.LogLevel.Fatal, file, rule.LoggerNamePattern);
                config.AddRule(rule.MinLevel, NLog.LogLevel.Fatal, console, rule.LoggerNamePattern);
            }
            config.AddRule(NLog.LogLevel.Warn, NLog.LogLevel.Fatal, file, "*");
            return config;
        }
    }
}
