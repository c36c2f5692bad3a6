// Stands in for the EIS identity service (REST API and OAuth token endpoint):
// the command line, "mono EisStandIn.exe [--port 8765] --seed seed.json".
using System;
using System.Threading;

namespace EisStandIn
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int port = 8765;
            string seed = null;
            int i = 0;
            for (; i + 1 < args.Length && (args[i] == "--seed" || args[i] == "--port"); i += 2)
            {
                seed = args[i] == "--seed" ? args[i + 1] : seed;
                port = args[i] == "--port" ? (int.TryParse(args[i + 1], out port) ? port : -1) : port;
            }
            if (seed == null || port <= 0 || i != args.Length)
            {
                Console.Error.WriteLine("usage: mono EisStandIn.exe [--port 8765] --seed seed.json");
                return 2;
            }
            EisServer server;
            try
            {
                server = new EisServer(port, seed);
                server.Start();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("EIS stand-in failed to start: " + e.Message);
                return 1;
            }
            Console.WriteLine("EIS stand-in listening on " + server.BaseUrl + "/");
            // Enter on a terminal stops it; otherwise (no terminal, or end of input) it runs until killed.
            bool terminal;
            try
            {
                terminal = !Console.IsInputRedirected;
            }
            catch (Exception)
            {
                terminal = false;
            }
            if (!terminal || Console.ReadLine() == null)
            {
                Thread.Sleep(Timeout.Infinite);
            }
            server.Dispose();
            return 0;
        }
    }
}
