using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace PelvaTec.Launcher
{
    /// <summary>
    /// Relaunches the program: waits until the running copy has ended (its single-instance lock
    /// is free), then starts QuateVik.exe from this folder with no arguments.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            // The mutex SingleInstance creates, named after the GUID in App.OnStartup.
            using (var mutex = new Mutex(false, "f10cca65-1481-4ddf-bf5b-8a17d5ce25ab"))
            {
                try
                {
                    mutex.WaitOne();
                }
                catch (AbandonedMutexException)
                {
                    // The copy ended without releasing it; the lock is taken all the same.
                }
                mutex.ReleaseMutex();
            }
            Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "QuateVik.exe"));
        }
    }
}
