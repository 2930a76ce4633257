/*
 * Tests the RADS view models against a local HTTP listener in place of the web server, checking
 * the exact requests they send. WebServerPeer takes a free loopback port and serves requests in a
 * background loop. It appends each request's method and raw URL to Requests under a lock, and
 * answers with whatever Reply returns for that URL. Each test builds real API clients from the
 * peer's options and a token valid for an hour, drives a view model, and compares the recorded
 * requests and the model's state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using PubSub;
using TellaVio.Client;
using TellaVio.Client.Libs;
using TellaVio.Entities;
using TellaVio.RADS.Libs.Messages;
using TellaVio.RADS.Models;
using TellaVio.RADS.ViewModels;
using Xunit;

namespace TellaVio.RADS.Tests
{
    /// <summary>
    /// A loopback HTTP peer standing for the web server: records "METHOD url" and answers with Reply(url).
    /// </summary>
    sealed class WebServerPeer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public readonly List<string> Requests = new List<string>();
        /// <summary>
        /// Each test can replace this. The default empty body answers every URL the test does not
        /// script.
        /// </summary>
        public Func<string, string> Reply = url => "";
        public readonly ServiceOptions Options;
        // A token that is still valid, so the clients go straight to the API.
        public readonly AuthToken Token = new AuthToken { token = "t", tokenExpires = DateTime.UtcNow.AddHours(1) };

        public WebServerPeer()
        {
            // Binding to port 0 lets the OS choose a free port. The probe is stopped again so
            // HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Options = new ServiceOptions { BaseUrl = $"http://127.0.0.1:{port}" };
            listener.Prefixes.Add(Options.BaseUrl + "/");
            listener.Start();
            // The serving loop is never awaited and runs until Dispose closes the listener.
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    string url = context.Request.RawUrl;
                    // The lock guards the list, because the test thread reads Requests while this
                    // loop may still be adding to it.
                    lock (Requests) Requests.Add(context.Request.HttpMethod + " " + url);
                    // Disposing the writer closes the response stream, which completes the
                    // response.
                    using (var writer = new StreamWriter(context.Response.OutputStream))
                        writer.Write(Reply(url));
                }
            });
        }

        public void Dispose() => listener.Close();
    }

    public class ViewModelTests
    {
        /// <summary>
        /// Shared by every test. Its card id, 300, matches the card route scripted in the main
        /// window test.
        /// </summary>
        static readonly Sysuser user = new Sysuser { Username = "jdoe", CardID = "300" };

        [Fact]
        public async Task CheckoutPutsEveryListedAssetOnTheUser()
        {
            using (var web = new WebServerPeer())
            {
                var vm = new CheckoutViewModel(new AssetClient(web.Options, web.Token));
                var asset = new Asset { ID = 7, Name = "Drill" };
                vm.Assets.Add(asset);

                // The single expected PUT shows that the listed asset is sent with the Checked Out
                // status and the user's name as query values, with the space encoded as %20.
                Assert.True(await vm.Checkout(user));

                Assert.Equal(new[] { "PUT /api/Asset/Checkin?assetId=7&checkinStatus=Checked%20Out&checkedOutTo=jdoe" }, web.Requests);
                Assert.Equal("Checked Out", asset.CheckinStatus);
                Assert.Equal("jdoe", asset.CheckedOutTo);
                Assert.True(vm.NotWorking);
            }
        }

        [Fact]
        public async Task CheckinListsTheUsersAssetsAndChecksInOnlyTheFoundOnes()
        {
            using (var web = new WebServerPeer())
            {
                // Only the checked-out route returns assets. Every other request, including the
                // PUTs, gets an empty body.
                web.Reply = url => url == "/api/Assets/CheckedOut/jdoe" ? "[{\"ID\":1,\"Name\":\"Drill\"},{\"ID\":2,\"Name\":\"Saw\"}]" : "";
                var vm = new CheckinViewModel(new AssetClient(web.Options, web.Token)) { User = user };

                await vm.Loaded();
                Assert.Equal(new long?[] { 1, 2 }, vm.Assets.Select(a => a.Asset.ID));
                // Loaded assets start as expected but not found, so checkin has nothing to send
                // until one is marked found.
                Assert.All(vm.Assets, a => Assert.True(a.Expected && !a.Found));

                vm.Assets[0].Found = true;
                Assert.True(await vm.Checkin());

                // Only asset 1, the found one, is checked in, with an empty checkedOutTo, and then
                // has its last observed time updated. Asset 2 produces no request.
                Assert.Equal(new[]
                {
                    "GET /api/Assets/CheckedOut/jdoe",
                    "PUT /api/Asset/Checkin?assetId=1&checkinStatus=Checked%20In&checkedOutTo=",
                    "PUT /api/Asset/LastObservedTime?assetId=1",
                }, web.Requests);
            }
        }

        [Fact]
        public async Task MainWindowSignsInByPasswordOrSmartCardAndOffersTheReaders()
        {
            using (var web = new WebServerPeer())
            {
                // Any URL under the readers service route returns two readers. The test expects
                // only the first to be offered and preselected.
                web.Reply = url =>
                    url.StartsWith("/api/Readers/Service") ? "[{\"Name\":\"Door\",\"ReaderModel\":\"Impinj R420\"},{\"Name\":\"Tag gateway\",\"ReaderModel\":\"InfinID VG100\"}]"
                    : url == "/api/User/Validate" ? "{\"Username\":\"jdoe\"}"
                    : url == "/api/User/Card/300" ? "{\"Username\":\"cardholder\",\"CardID\":\"300\"}" : "";
                var shown = new List<string>();
                // Collects what the view model publishes for display, so the warnings given
                // without a signed-in user can be checked.
                Hub.Default.Subscribe<DisplayMessage>(m => shown.Add(m.Message));
                var vm = new MainViewModel(new ReaderClient(web.Options, web.Token), new UserClient(web.Options, web.Token), new ResourceModel());

                await vm.Loaded();
                Assert.Equal("Door", Assert.Single(vm.Readers).Name);
                Assert.Equal("Door", vm.SelectedReader.Name);

                // With no user, StartCheckout refuses and publishes the first message; the login
                // with empty fields then publishes the second.
                Assert.False(vm.StartCheckout());
                vm.LoginCommand.Execute(null);
                Assert.Equal(new[] { "Please sign in first", "Username and Password must have a value" }, shown);

                vm.Username = "jdoe";
                vm.Password = "pw";
                vm.LoginCommand.Execute(null);
                // The login command runs unawaited, so the test polls until the user arrives.
                await Until(() => vm.CurrentUser != null);
                Assert.Equal("jdoe", vm.CurrentUser.Username);

                // A card read by SmartCardModel reaches the main window through the hub.
                Hub.Default.Publish(new SmartCardReadMessage("300"));
                // The card read replaces the password user with the card's user.
                await Until(() => vm.CurrentUser.Username == "cardholder");
                Assert.Equal("cardholder", vm.CurrentUser.Username);
                Assert.True(vm.StartCheckin());
                // Removing this subscription keeps later tests' display messages out of this list.
                Hub.Default.Unsubscribe<DisplayMessage>();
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
