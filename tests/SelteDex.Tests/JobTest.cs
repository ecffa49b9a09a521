using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;
using SelteDex.Device;
using SelteDex.WebService;
using Xunit;

// App.Database, Global and the phone are process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelteDex.Tests
{
    /// <summary>
    /// Each test gets the web service stand-in on 127.0.0.1 with fresh seed data, and the app on
    /// the phone stand-in with its own empty data folder, showing the Login page.
    /// </summary>
    public abstract class JobTest : IDisposable
    {
        protected readonly WebApplication Server;
        protected readonly Store Store;
        protected readonly string Url;
        protected Phone Phone;
        protected readonly string Data = Path.Combine(Path.GetTempPath(), "seltedex-tests", Guid.NewGuid().ToString("N"));

        protected JobTest()
        {
            Server = SelteDex.WebService.Server.Build(0);
            Server.StartAsync().GetAwaiter().GetResult();
            Store = Server.GetStore();
            Url = SelteDex.WebService.Server.Url(Server);
            Phone = Phone.Start(Data);
        }

        public void Dispose()
        {
            Phone.Stop();
            Server.StopAsync().GetAwaiter().GetResult();
            Directory.Delete(Data, true);
        }

        /// <summary>Runs the commands one by one and returns what the phone showed after the last.</summary>
        protected string Do(params string[] commands)
        {
            string screen = "";
            foreach (string c in commands)
            {
                screen = Phone.Run(c);
                Assert.DoesNotContain("CRASH", screen);
            }
            return screen;
        }

        /// <summary>Saves the web service address on the Settings page, as a person does once.</summary>
        protected void SetAddress(string url) => Do("tap Settings", "type webServiceEndPoint " + url, "tap Save", "back");

        /// <summary>Signs in on the Login page; returns the screen after it.</summary>
        protected string SignIn(string user = "jsmith", string password = "pass1")
        {
            if (string.IsNullOrEmpty(Phone.Ui(() => SelteDex.Utilities.SMServices.SMURL)))
            {
                SetAddress(Url);
            }
            return Do("type usernameEntry " + user, "type passwordEntry " + password, "tap Login");
        }

        /// <summary>
        /// Points the app at a folder of the web service that has no routes, so each request is
        /// answered with an error status (404), as by a server in trouble.
        /// </summary>
        protected void BreakServer() => Phone.Ui(() => SelteDex.Utilities.SMServices.SMURL = Url + "/down");

        /// <summary>
        /// Runs the commands with the app pointed at an address that takes each request and never
        /// answers, and asserts that the UI thread stays free while the app waits (after 2.5 s the
        /// address is closed, so the waiting request fails); the address is then set back.
        /// </summary>
        protected void AssertNoFreeze(params string[] commands)
        {
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            string url = Phone.Ui(() => SelteDex.Utilities.SMServices.SMURL);
            Phone.Ui(() => SelteDex.Utilities.SMServices.SMURL = "http://" + silent.LocalEndpoint);
            // Own threads, not the thread pool, so a busy pool late in the run is not taken for a freeze.
            bool answered = false;
            var probe = new Thread(() =>
            {
                Thread.Sleep(2500);
                var ui = new Thread(() => Phone.Ui(() => 0)) { IsBackground = true };
                ui.Start();
                answered = ui.Join(1000);
                silent.Stop();
            });
            probe.Start();
            Do(commands);
            probe.Join();
            Assert.True(answered, "the UI thread froze while the app waited on the server");
            Phone.Ui(() => SelteDex.Utilities.SMServices.SMURL = url);
        }

        /// <summary>The last alert's title and message, as "Title: message".</summary>
        protected string LastAlert => Phone.Alerts.Count == 0 ? "" : Phone.Alerts[^1].Title + ": " + Phone.Alerts[^1].Message;
    }
}
