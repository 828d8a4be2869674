// Stand-in for the game's server: the console start. Usage: UplinkServer [port] (default 8089;
// 0 picks a free port). Prints "listening on ws://127.0.0.1:PORT/api", then one line per request.
// Runs until Ctrl+C or a termination signal; a closed standard input does not stop it.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace UplinkServer
{
    public static class Program
    {
        public const int DefaultPort = 8089;

        public static int Main(string[] args)
        {
            int port = DefaultPort;
            if (args.Length > 0 && (!int.TryParse(args[0], out port) || port < 0 || port > 65535))
            {
                Console.Error.WriteLine("usage: UplinkServer [port]   (default " + DefaultPort + ", 0 = any free port)");
                return 2;
            }

            var server = new Server();
            try
            {
                server.Start(port);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("UplinkServer cannot listen on port " + port + ": " + ex.Message);
                return 1;
            }
            Console.WriteLine("UplinkServer listening on " + server.Url);

            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => { stop.Set(); server.Stop(); };
            // A termination signal (kill) ends the wait too, so Main still stops the server itself.
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, context => { context.Cancel = true; stop.Set(); }))
                stop.WaitOne();

            server.Stop();
            Console.WriteLine("UplinkServer stopped");
            return 0;
        }
    }
}
