using System;
using System.Globalization;
using System.Threading.Tasks;

namespace WinStore.Instrumentation
{
    /// <summary>
    /// Writes the program's log, a line each on standard output. Once async logging is on, lines go through the
    /// writer's async call in order, and those still pending are written before the process exits.
    /// </summary>
    public static class Log
    {
        private static readonly object _Lock = new object();
        private static Task _pending = Task.CompletedTask;
        private static bool _asyncLogging;

        static Log()
        {
            AppDomain.CurrentDomain.ProcessExit += (sender, args) => Flush();
        }

        /// <summary>
        /// Turns async logging on when asked; once on, it stays on.
        /// </summary>
        public static void EnableAsyncLogging(bool enable)
        {
            lock (_Lock)
            {
                _asyncLogging |= enable;
            }
        }

        public static void LogInformation(string format, params object[] args)
        {
            Write("INFO", Format(format, args));
        }

        public static void LogWarning(string format, params object[] args)
        {
            Write("WARN", Format(format, args));
        }

        public static void LogExceptionCatch(Exception ex, string format, params object[] args)
        {
            Write("ERROR", Format(format, args) + " " + ex.GetType().Name + ": " + ex.Message);
        }

        public static Exception LogExceptionThrow(Exception ex)
        {
            Write("ERROR", "Throwing " + ex.GetType().Name + ": " + ex.Message);
            return ex;
        }

        /// <summary>
        /// Waits until every pending line is written.
        /// </summary>
        public static void Flush()
        {
            Task pending;
            lock (_Lock)
            {
                pending = _pending;
            }
            pending.Wait();
        }

        private static string Format(string format, object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        private static void Write(string level, string message)
        {
            string line = Format("{0:HH:mm:ss.fff} {1,-5} {2}", new object[] { DateTime.Now, level, message });
            lock (_Lock)
            {
                if (_asyncLogging)
                {
                    _pending = _pending.ContinueWith(_ => Console.Out.WriteLineAsync(line)).Unwrap();
                }
                else
                {
                    Console.Out.WriteLine(line);
                }
            }
        }
    }
}
