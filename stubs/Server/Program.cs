// Stand-in for the product's book service (stubs/Server): command line.
using System;
using System.IO;
using System.Threading;

namespace StubServer
{
    public static class Program
    {
        private const string Usage = "usage: Server <port> <books folder> <account login> <account password> [<Kindle limit>]";

        public static int Main(string[] args)
        {
            int kindleLimit = 0;
            if (args.Length is < 4 or > 5 || !int.TryParse(args[0], out int port) || !Directory.Exists(args[1])
                || (args.Length == 5 && (!int.TryParse(args[4], out kindleLimit) || kindleLimit < 0)))
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            using var server = new BookServer(port, args[1], args[2], args[3]) { KindleLimit = args.Length == 5 ? kindleLimit : null };
            server.Start();
            Console.WriteLine($"Serving {server.Library.Books.Count} books from {args[1]} on http://{server.Address}/ (Ctrl+C stops)");

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (_, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            // A stop by signal (kill) ends the same way, so the secure front's trusted certificate goes with the process.
            using var terminate = System.Runtime.InteropServices.PosixSignalRegistration.Create(System.Runtime.InteropServices.PosixSignal.SIGTERM, signal =>
            {
                signal.Cancel = true;
                stop.Set();
            });
            stop.Wait();
            return 0;
        }
    }
}
