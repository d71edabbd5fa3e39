// Stand-in for the host application's logging (torneTec.SystemDesk.Core.Logging): a performance
// monitor measures the time from its creation until it is disposed and logs it under its text.
using System;
using System.Diagnostics;

namespace torneTec.SystemDesk.Core.Logging
{
    public interface ILoggingMonitor : IDisposable
    {
    }

    public abstract class LoggingMonitor : ILoggingMonitor
    {
        /// <summary>
        /// Raised with every line a monitor logs.
        /// </summary>
        public static event Action<string> Logged;

        public string Text { get; private set; }

        public static ILoggingMonitor GetInstance<T>(string text) where T : LoggingMonitor, new()
        {
            T monitor = new T();
            monitor.Text = text;
            return monitor;
        }

        public abstract void Dispose();

        protected static void Log(string line)
        {
            Action<string> handler = Logged;
            if (handler != null)
            {
                handler(line);
            }
        }
    }

    public class PerformanceLoggingMonitor : LoggingMonitor
    {
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();

        public override void Dispose()
        {
            this.stopwatch.Stop();
            Log(this.Text + ": " + this.stopwatch.ElapsedMilliseconds + " ms");
        }
    }
}
