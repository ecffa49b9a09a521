// Stand-in for the time-keeping web service: builds the app on 127.0.0.1 (used by Program and, in-process, by tests).
using System.Net;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace SelteDex.WebService
{
    public static class Server
    {
        /// <summary>
        /// seed.json beside the assembly (it is copied to the output of this project and of
        /// projects that reference it).
        /// </summary>
        public static string DefaultSeedPath => Path.Combine(AppContext.BaseDirectory, "seed.json");

        /// <summary>
        /// Builds the service on 127.0.0.1:port (0 picks a free port; read it with Url after
        /// start) with a fresh Store from the seed file. Call StartAsync/StopAsync on the result.
        /// </summary>
        public static WebApplication Build(int port, string seedPath = null)
        {
            var store = Store.Load(seedPath ?? DefaultSeedPath);
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port));
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Services.AddSingleton(store);
            var app = builder.Build();
            Routes.Map(app, store);
            return app;
        }

        /// <summary>
        /// The in-memory data the running app answers from.
        /// </summary>
        public static Store GetStore(this WebApplication app)
        {
            return app.Services.GetRequiredService<Store>();
        }

        /// <summary>
        /// The address to store as the app's web service address, e.g. "http://127.0.0.1:5080"
        /// (only known once the app has started).
        /// </summary>
        public static string Url(WebApplication app)
        {
            return app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
        }
    }
}
