// Stand-in for the host's ManagedLogging library: writes each DebugLvl line to a log file named
// after the name given to Initialize, in the folder CV_LOG_DIR (the temporary folder by default).
using System;
using System.IO;

namespace ManagedLogging
{
    public class EvEventLogger
    {
        public static EvEventLogger Instance { get; } = new EvEventLogger();
        private readonly object _lock = new object();
        private string _path;
        private string _focus;

        public void Initialize(string name, string focus, long flags)
        {
            string dir = Environment.GetEnvironmentVariable("CV_LOG_DIR");
            if (string.IsNullOrEmpty(dir))
            {
                dir = Path.GetTempPath();
            }
            lock (_lock)
            {
                _path = Path.Combine(dir, name + ".log");
                _focus = focus;
            }
        }

        /// <summary>
        /// Lines logged before Initialize are dropped: there is no file to write them to yet.
        /// </summary>
        public void DebugLvl(int level, string function, string format, params object[] args)
        {
            string text = args.Length == 0 ? format : string.Format(format, args);
            lock (_lock)
            {
                if (_path == null)
                {
                    return;
                }
                File.AppendAllText(_path, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} [{2}] {3} {4}{5}",
                    DateTime.Now, _focus, level, function, text, Environment.NewLine));
            }
        }
    }
}
