/*
 * Signs in through MainViewModel against a running web server and its database, wiring the view
 * model with the program's appsettings.json and a real service container. The WebServer fixture
 * reuses a server that already accepts connections; otherwise it starts the built web project and
 * polls the port until it answers. The test inserts two users sharing a random suffix and reads
 * the client secret registered for this app. It then checks a card sign-in, a refused password, a
 * correct password, and whether checkout may start with and without a user.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using PubSub;
using TellaVio.Client;
using TellaVio.Client.Interface;
using TellaVio.Client.Libs;
using TellaVio.RADS.Libs.Messages;
using TellaVio.RADS.Models;
using TellaVio.RADS.ViewModels;
using Xunit;

// MainViewModel subscribes to the hub for good, so its tests must not overlap.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TellaVio.RADS.Tests
{
    /// <summary>
    /// The web server RADS's appsettings.json points at (127.0.0.1:5000), started from its build
    /// output as README does unless it runs already, over the database of its appsettings.json.
    /// </summary>
    public sealed class WebServer : IDisposable
    {
        public const string ConnStr = "Host=127.0.0.1;Port=5432;Database=tellavio;Username=postgres;Password=postgres";
        private readonly Process process;

        public WebServer()
        {
            // When something already listens, no process is started: process stays null and
            // Dispose kills nothing.
            if (!Listening())
            {
                var root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                // Walks up from the test output folder to the folder holding the solution file,
                // then finds the web project's build output relative to it.
                while (!File.Exists(Path.Combine(root.FullName, "TellaVio.sln")))
                {
                    root = root.Parent;
                }
                var dir = Path.Combine(root.FullName, "012_TellaVioWeb", "bin", "Debug", "net10.0");
                // Standard output is redirected and then drained by the empty handler and
                // BeginOutputReadLine, so the child process never blocks writing to a full pipe.
                process = Process.Start(new ProcessStartInfo("dotnet", "TellaVio.Web.dll") { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true });
                process.OutputDataReceived += (s, e) => { };
                process.BeginOutputReadLine();
                // Polls up to 120 times at 500 ms intervals, about 60 seconds. If the port still
                // does not answer, the constructor returns anyway.
                for (int i = 0; i < 120 && !Listening(); i++)
                {
                    Thread.Sleep(500);
                }
            }
        }

        /// <summary>
        /// A successful TCP connect is the readiness test. A refused connect raises SocketException
        /// and counts as not listening.
        /// </summary>
        private static bool Listening()
        {
            try
            {
                using (new TcpClient("127.0.0.1", 5000))
                {
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            if (process != null && !process.HasExited)
            {
                // Only a process this fixture started is killed, and it is given up to 5 seconds
                // to exit.
                process.Kill();
                process.WaitForExit(5000);
            }
        }
    }

    public class SignInTests : IClassFixture<WebServer>
    {
        [Fact]
        public async Task MainViewModelSignsInAtTheWebServerByCardAndByPasswordRefusesAWrongOneAndOpensCheckout()
        {
            // One suffix ties together the password user, its card id and a second card holder, so
            // reruns against the same database do not collide on names or cards.
            string suffix = Guid.NewGuid().ToString("N").Substring(0, 8), name = "rads" + suffix, card = "C" + suffix;
            string secret;
            using (var conn = new NpgsqlConnection(WebServer.ConnStr))
            {
                await conn.ExecuteAsync("INSERT INTO sysuser (username, password, cardid, usertype, companyid) VALUES (@name, 'pw', @card, 'View Only', 1), (@cardholder, 'pw2', @card2, 'View Only', 1)",
                    new { name, card, cardholder = "holder" + suffix, card2 = "H" + suffix });
                // The client secret is read from the database, so the client authenticates with
                // the value this install registered.
                secret = await conn.ExecuteScalarAsync<string>("SELECT secret FROM clientapp WHERE clientid='TellaVioRADS'");
            }

            // MainWindow's own wiring: ServiceOptions from the appsettings.json beside the program
            // (with the install's client secret), one AuthToken, the clients and the view model.
            var configuration = new ConfigurationBuilder().SetBasePath(AppDomain.CurrentDomain.BaseDirectory).AddJsonFile("appsettings.json").Build();
            var services = new ServiceCollection();
            // The options object that ConfigurePOCO returns is given the secret before the
            // provider is built, so the clients receive it.
            services.ConfigurePOCO<ServiceOptions>(configuration.GetSection("ConfigSettings:ServiceOptions")).ClientSecret = secret;
            services.AddSingleton<AuthToken>();
            services.AddSingleton<ISysuserRepository, UserClient>();
            services.AddSingleton<IReaderRepository, ReaderClient>();
            services.AddSingleton<IResourceModel, ResourceModel>();
            services.AddSingleton<MainViewModel>();
            var provider = services.BuildServiceProvider();
            var vm = provider.GetService<MainViewModel>();
            try
            {
                await vm.Loaded();
                // Reading the second user's card signs that user in without a password.
                Assert.True(await vm.SmartCardRead("H" + suffix));
                Assert.Equal("holder" + suffix, vm.CurrentUser.Username);

                // The login command runs unawaited, where a failed request would end the process;
                // the same call, awaited, first shows the route answers a wrong password with no user.
                Assert.Null(await provider.GetService<ISysuserRepository>().ValidateUsernamePassword(name, "wrong"));
                vm.Username = name;
                vm.Password = "wrong";
                vm.LoginCommand.Execute(null);
                // Until gives up after about 5 seconds without failing, so the assertion on the
                // next line is what actually checks the refusal.
                await Until(() => vm.CurrentUser == null);
                Assert.False(vm.StartCheckout());

                vm.Password = "pw";
                vm.LoginCommand.Execute(null);
                await Until(() => vm.CurrentUser != null);
                // The password user's card id shows that the view model now holds the user from
                // the password route, not the earlier card holder.
                Assert.Equal(card, vm.CurrentUser.CardID);
                Assert.True(vm.StartCheckout());
            }
            finally
            {
                // Removing the card-read subscription in finally stops this view model from
                // reacting to cards that later tests publish.
                Hub.Default.Unsubscribe<SmartCardReadMessage>();
            }
        }

        /// <summary>
        /// Checks the condition up to 100 times at 50 ms intervals, about 5 seconds, and returns
        /// silently on timeout.
        /// </summary>
        static async Task Until(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                await Task.Delay(50);
        }
    }
}
