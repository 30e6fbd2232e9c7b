using System;
using System.IO;

namespace Player
{
    /// <summary>
    /// Runs the app: <c>dotnet run --project example/Player [-- --data folder] [--commands file] [--platform ios] [--link url] [--server stop]</c>.
    /// Reads one command a line from the file or stdin and prints what the app shows (see the README); with a link, the
    /// app is opened by it, and with the server stopped, it starts off line.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string data = Path.Combine(Directory.GetCurrentDirectory(), "PlayerData");
            string commands = null;
            string platform = null;
            string link = null;
            string server = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--data": data = args[i + 1]; break;
                    case "--commands": commands = args[i + 1]; break;
                    case "--platform": platform = args[i + 1]; break;
                    case "--link": link = args[i + 1]; break;
                    case "--server": server = args[i + 1]; break;
                    default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
                }
            }

            var app = new App();
            if (server != null)
            {
                Console.Write(app.Execute("server " + server));
            }
            Console.Write(app.Start(data, platform, link));
            TextReader input = commands != null ? new StreamReader(commands) : Console.In;
            string line;
            while (!app.Quit && (line = input.ReadLine()) != null)
            {
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#"))
                {
                    continue;
                }
                Console.WriteLine("> " + line.Trim());
                Console.Write(app.Execute(line));
            }
            app.Stop();
            return 0;
        }
    }
}
