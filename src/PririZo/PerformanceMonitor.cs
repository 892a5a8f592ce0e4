using System;
using System.Threading;

namespace PririZo
{
    /// <summary>
    /// Keeps a single instance: holds a named mutex until disposed
    /// </summary>
    internal sealed class PerformanceMonitor : IDisposable
    {
        private readonly Mutex mutex;

        public PerformanceMonitor(string name, int milliseconds)
        {
            mutex = new Mutex(false, name);
            if (!mutex.WaitOne(milliseconds))
            {
                mutex.Dispose();
                throw new TimeoutException();
            }
        }

        public void Dispose()
        {
            mutex.ReleaseMutex();
            mutex.Dispose();
        }
    }
}
