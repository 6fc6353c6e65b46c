// Stand-in for the game's Belvinia backend server: the program that runs it alone.
//   dotnet run --project stubs/BelviniaServer -- --prefix http://127.0.0.1:8787/ --data DIR --content content [--days-ahead N]
// (--days-ahead: the server's clock runs N days ahead of this machine's, e.g. to end a league season or a training.)
using System;
using System.Threading;

namespace BelviniaServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string prefix = "http://127.0.0.1:8787/", data = "server-data", content = "content";
            double daysAhead = 0;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--prefix": prefix = args[i + 1]; break;
                    case "--data": data = args[i + 1]; break;
                    case "--content": content = args[i + 1]; break;
                    case "--days-ahead": daysAhead = double.Parse(args[i + 1], System.Globalization.CultureInfo.InvariantCulture); break;
                    default: Console.Error.WriteLine("Unknown option " + args[i]); return 2;
                }
            }
            using (var server = Server.Start(prefix, data, content))
            {
                server.Clock = () => DateTime.UtcNow.AddDays(daysAhead);
                Console.WriteLine("Belvinia server stand-in listening on " + server.Prefix + " (Ctrl+C stops it)");
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
            return 0;
        }
    }
}
