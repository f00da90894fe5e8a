// Stand-in for the SupportAssist client framework: the logger, one line to standard error an
// entry.

namespace Torritix.SupportAssist.Client.Logger
{
    public interface ILogger
    {
        void Info(string message);
        void Debug(string message);
        void Warning(string message);
        void Error(string message);
    }

    public static class LogManager
    {
        public static ILogger GetLogger(Type type) => new ConsoleLogger(type.Name);

        private sealed class ConsoleLogger(string source) : ILogger
        {
            public void Info(string message) => Write("INFO", message);
            public void Debug(string message) => Write("DEBUG", message);
            public void Warning(string message) => Write("WARN", message);
            public void Error(string message) => Write("ERROR", message);

            private void Write(string level, string message) =>
                Console.Error.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {level} {source}: {message}");
        }
    }
}
