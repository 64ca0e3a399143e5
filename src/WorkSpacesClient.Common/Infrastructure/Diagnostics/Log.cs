using System.Text;
using System.Text.RegularExpressions;

namespace WorkSpacesClient.Common.Infrastructure.Diagnostics
{
    /// <summary>
    /// The client's log: one file under the log folder. A message may carry positional ({0}) or named ({name})
    /// holes; named holes take the arguments in order, and arguments no hole takes (an exception, say) follow the message.
    /// </summary>
    public static class Log
    {
        private const string LogFileName = "WorkSpacesClient.log";
        private static readonly Regex Hole = new Regex(@"\{\{|\}\}|\{([A-Za-z0-9_@$]+)(,-?\d+)?(:[^}]*)?\}", RegexOptions.Compiled);
        private static readonly object FileLock = new object();
        private static string _logFilePath;

        public static string LogFilePath => _logFilePath;

        public static void Initialize(string logFolder)
        {
            Directory.CreateDirectory(logFolder);
            _logFilePath = Path.Combine(logFolder, LogFileName);
        }

        public static void Verbose(string message, params object[] args) => Write("VERBOSE", message, args);

        public static void Debug(string message, params object[] args) => Write("DEBUG", message, args);

        public static void Info(string message, params object[] args) => Write("INFO", message, args);

        public static void Warning(string message, params object[] args) => Write("WARN", message, args);

        public static void Error(string message, params object[] args) => Write("ERROR", message, args);

        /// <summary>The level the protocol libraries are asked to log at.</summary>
        public static ProtocolLogLevel GetProtocolLogLevel() => ProtocolLogLevel.Information;

        /// <summary>A line the DCV library logged, at the time and level it gives; lines above the protocol level are dropped.</summary>
        public static void DcvLog(DateTime time, ProtocolLogLevel level, string message, params object[] args)
        {
            if (level == ProtocolLogLevel.None || level > GetProtocolLogLevel())
            {
                return;
            }

            Write(time, "DCV " + level.ToString().ToUpperInvariant(), message, args);
        }

        public static string Format(string message, params object[] args)
        {
            if (args == null || args.Length == 0)
            {
                return message;
            }

            var used = new bool[args.Length];
            var next = 0;
            var text = Hole.Replace(message ?? string.Empty, match =>
            {
                if (match.Value == "{{") return "{";
                if (match.Value == "}}") return "}";
                var name = match.Groups[1].Value;
                var index = int.TryParse(name, out var position) ? position : next++;
                if (index >= args.Length)
                {
                    return match.Value;
                }
                used[index] = true;
                return string.Format("{0" + match.Groups[2].Value + match.Groups[3].Value + "}", args[index]);
            });

            var builder = new StringBuilder(text);
            for (var i = 0; i < args.Length; i++)
            {
                if (!used[i])
                {
                    builder.Append(' ').Append(args[i]);
                }
            }
            return builder.ToString();
        }

        private static void Write(string level, string message, object[] args) => Write(DateTime.Now, level, message, args);

        private static void Write(DateTime time, string level, string message, object[] args)
        {
            string line;
            try
            {
                line = $"{time:yyyy-MM-dd HH:mm:ss.fff} [{level}] [{Environment.CurrentManagedThreadId}] {Format(message, args)}";
            }
            catch (FormatException)
            {
                line = $"{time:yyyy-MM-dd HH:mm:ss.fff} [{level}] [{Environment.CurrentManagedThreadId}] {message} {string.Join(" ", args)}";
            }

            var path = _logFilePath;
            if (path == null)
            {
                return;
            }
            lock (FileLock)
            {
                try
                {
                    File.AppendAllText(path, line + Environment.NewLine);
                }
                catch (IOException)
                {
                    // A line that cannot be written (the folder is gone, the disk is full) is lost, not fatal.
                }
            }
        }
    }
}
