// Stand-in for the time-keeping web service: command-line start (`dotnet run -- 5080` or `-- --port 5080`).
namespace SelteDex.WebService
{
    static class Program
    {
        static void Main(string[] args)
        {
            int port = 5080;
            for (int i = 0; i < args.Length; i++)
            {
                string a = args[i];
                if (a == "--port" && i + 1 < args.Length)
                {
                    a = args[++i];
                }
                else if (a.StartsWith("--port="))
                {
                    a = a.Substring(7);
                }
                if (int.TryParse(a, out int p))
                {
                    port = p;
                }
            }
            var app = Server.Build(port, null);
            app.Start();
            Console.WriteLine("Web service stand-in listening on " + Server.Url(app));
            app.WaitForShutdown();
        }
    }
}
