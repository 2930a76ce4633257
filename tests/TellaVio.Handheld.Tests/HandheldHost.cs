using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Ninject;
using PubSub;
using TellaVio.Handheld.Example;
using TellaVio.Handheld.Libs.Messages;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TellaVio.Handheld.Tests
{
    /// <summary>
    /// The web server's own host on a loopback port, and the app started on it by its host program
    /// (Forms platform stand-in, first start in batch mode as a user of company 1), on the app's UI thread.
    /// </summary>
    public sealed class HandheldHost : IAsyncLifetime
    {
        public const string Url = "http://127.0.0.1:5077";
        readonly MainLoop loop = new MainLoop();
        readonly TaskCompletionSource<int> stop = new TaskCompletionSource<int>();
        WebApplication web;

        public string Started { get; private set; }
        /// <summary>What the app has told its user (notifications and alerts).</summary>
        public List<string> Notices { get; } = new List<string>();

        public T Server<T>() => web.Services.GetRequiredService<T>();
        public T App<T>() => Handheld.App.Container.Get<T>();

        /// <summary>Runs a job on the app's UI thread and hands back what it told the user meanwhile.</summary>
        public async Task<(T Result, string[] Notices)> Ui<T>(Func<Task<T>> job)
        {
            int seen;
            lock (Notices) seen = Notices.Count;
            var result = await loop.Invoke(job);
            lock (Notices) return (result, Notices.Skip(seen).ToArray());
        }

        public async Task InitializeAsync()
        {
            web = TellaVio.Web.Program.Build(new[] { "--urls", Url });
            await TellaVio.Web.Program.Start(web);
            await SeedServer();
            var started = new TaskCompletionSource<string>();
            new Thread(() => loop.Run(async () =>
            {
                Host.Start(loop, alert => { Notice(alert.Message); return true; }, Username, Username, Notice);
                started.SetResult(await FirstStart.Run(Url, "Batch Mode"));
                return await stop.Task;
            })) { IsBackground = true }.Start();
            Started = await started.Task;
        }

        void Notice(string text) { lock (Notices) Notices.Add(text); }

        /// <summary>A user of company 1 (admin is the super admin, whose asset changes the server refuses).</summary>
        public string Username { get; } = "handheld" + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>What the server holds before the first sync: the user, an asset with its tag at a location.</summary>
        async Task SeedServer()
        {
            await Server<TellaVio.Repository.Interfaces.ISysuserRepository>().Insert(1, new Entities.Sysuser { Username = Username, Password = Username, UserType = "Create, Edit, Delete", FirstName = "Hand", LastName = "Held", Email = Username + "@example.invalid" }, "test");
            var locations = Server<TellaVio.Repository.Interfaces.ILocationRepository>();
            var assets = Server<TellaVio.Repository.Interfaces.IAssetRepository>();
            if (await locations.GetByName(1, "Handheld test room") == null)
                await locations.Insert(1, new Entities.Location { Name = "Handheld test room", Site = "Handheld site", RfidTag = LocationTag }, "test");
            Location = await locations.GetByName(1, "Handheld test room");
            var asset = await assets.GetByName(1, "Handheld test asset");
            if (asset == null)
                await assets.Insert(1, new Entities.Asset { Name = "Handheld test asset", RfidTag = "E2000017221101441890ABCD", LocationID = Location.ID }, "test");
            else if (asset.LocationID != Location.ID)
                await assets.UpdateLocation(1, asset.ID.Value, Location.ID, null, true, false, false, "test");
        }

        public Entities.Location Location { get; private set; }
        public const string LocationTag = "E28011606000020E2D5B0002";

        public async Task DisposeAsync()
        {
            stop.TrySetResult(0);
            // The assets the jobs made go again: the server's evaluation licence allows 50.
            var assets = Server<TellaVio.Repository.Interfaces.IAssetRepository>();
            var made = (await assets.GetAll(1, "Handheld")).Where(a => a.Name.StartsWith("Handheld ") && a.Name != "Handheld test asset");
            await assets.Delete(1, made.Select(a => a.ID.Value).ToArray(), "test");
            await web.StopAsync();
        }
    }

    [CollectionDefinition("handheld")]
    public class HandheldCollection : ICollectionFixture<HandheldHost> { }
}
