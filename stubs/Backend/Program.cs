// Stand-in for the back-end servers, run by hand: starts BackendServer on 127.0.0.1 with the
// seeded state and serves until Ctrl+C. Usage: Backend.exe [port]  (default 5080).
using System;
using System.Threading;

namespace Stubs.Backend
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var port = 5080;
            if (args.Length > 0 && (!int.TryParse(args[0], out port) || port <= 0 || port > 65535))
            {
                Console.Error.WriteLine("usage: Backend.exe [port]");
                return 2;
            }

            var server = new BackendServer();
            server.Start(port);
            Console.WriteLine("Back-end stand-in listening on " + server.BaseUrl);
            Console.WriteLine("Web account: demo@quatevik.test / quatevik-demo. Ctrl+C stops.");

            var stopped = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stopped.Set();
            };
            stopped.WaitOne();
            server.Stop();
            return 0;
        }
    }
}
