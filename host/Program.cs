// The start: runs the game in the engine stand-in. Options: --data DIR, --backend URL, --language NAME, --platform NAME,
// --speed N, --script FILE (--resources DIR, --content DIR to point elsewhere). Commands, one a line, from standard input
// or the script: tap NAME, call TYPE.METHOD [ARGS], type NAME TEXT, wait SECONDS, screen, quit. Frames keep running
// between commands; the end of the input quits.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            HostOptions options;
            try
            {
                options = HostOptions.Parse(args);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine("usage: Host [--data DIR] [--backend URL] [--language NAME] [--platform NAME] [--speed N] [--script FILE]");
                return 2;
            }

            ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
            TextReader input = options.Script != null ? new StreamReader(options.Script) : Console.In;
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null) lines.Enqueue(line);
                lines.Enqueue("quit");
            });
            reader.IsBackground = true;

            using (GameHost host = new GameHost(options))
            {
                host.Start();
                if (host.Server != null) Console.Error.WriteLine("[Host] server stand-in started at " + options.Backend);
                reader.Start();
                while (!EngineHost.QuitRequested)
                {
                    string line;
                    if (lines.TryDequeue(out line))
                    {
                        string output = host.Execute(line);
                        if (output.Length > 0) Console.Out.WriteLine(output.TrimEnd('\n', '\r'));
                        Console.Out.Flush();
                    }
                    host.Frames(1);
                }
                host.Quit();
            }
            return 0;
        }
    }
}
