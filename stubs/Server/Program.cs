// Local stand-in for the remote building API (Solsatra), the weather service, the FCM backoffice and the media host, which can't be had here: the command line (`dotnet run --project stubs/Server -- --port 5080 [--data path]`).
using System;
using System.Globalization;

namespace Telnorex.Server
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var port = 5080;
            string data = null;
            for (var i = 0; i < args.Length; i++)
            {
                var value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--port":
                        if (!int.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out port)) return Usage();
                        i++;
                        break;
                    case "--urls":
                        // e.g. http://127.0.0.1:5080: only the port is taken, the address stays 127.0.0.1.
                        if (value == null || !Uri.TryCreate(value.Split(';')[0], UriKind.Absolute, out var uri)) return Usage();
                        port = uri.Port;
                        i++;
                        break;
                    case "--data":
                        if (value == null) return Usage();
                        data = value;
                        i++;
                        break;
                    default:
                        return Usage();
                }
            }

            using (var server = LocalServer.Start(port, data))
            {
                Console.WriteLine($"Telnorex local server on {server.BaseAddress} (data: {server.Data.Path}); Ctrl+C stops it.");
                server.WaitForShutdown();
            }
            return 0;
        }

        private static int Usage()
        {
            Console.Error.WriteLine("usage: Telnorex.Server [--port 5080 | --urls http://127.0.0.1:5080] [--data data.json]");
            return 2;
        }
    }
}
