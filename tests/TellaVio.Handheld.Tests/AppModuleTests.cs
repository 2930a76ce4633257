/*
 * Builds the app's Ninject kernel as the Android head does, except that HostModule supplies the
 * platform bindings. The test then checks that every binding the app module makes resolves in both
 * connection modes. The settings store, connection mode, service options and auth token are set
 * before the kernel is built. The repository types that resolve follow the mode set beforehand:
 * the local repositories in batch mode and the web clients in web services mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using IdentityModel.OidcClient.Browser;
using Ninject;
using Ninject.Modules;
using TellaVio.Client.Interface;
using TellaVio.Client.Libs;
using TellaVio.Handheld;
using TellaVio.Handheld.Droid.Libs;
using TellaVio.Handheld.Libs;
using TellaVio.Handheld.Scanners;
using TellaVio.Handheld.Services;
using TellaVio.HandheldRepository.Services;
using Xunit;

namespace TellaVio.Handheld.Tests
{
    /// <summary>Settings kept in memory, as a host without device preferences keeps them.</summary>
    public class MemorySettingsStore : ISettingsStore
    {
        /// <summary>
        /// Values are stored boxed, and Get casts them back to T. Reading a key as a different type
        /// from the one it was set with throws InvalidCastException, while a missing key yields the
        /// default.
        /// </summary>
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public T Get<T>(string key, T defaultValue) => values.TryGetValue(key, out var v) ? (T)v : defaultValue;
        public void Set<T>(string key, T value) => values[key] = value;
    }

    /// <summary>What the Android head binds from Mono.Android, as a host without it binds it.</summary>
    class HostModule : NinjectModule
    {
        class Version : IAppVersionAndBuild { public string GetVersionNumber() => "1.0"; public string GetBuildNumber() => "1"; }
        class Location : ILocationServicesManager { public bool LocationServicesEnabled() => true; }
        class Sound : ISystemSound { public void SystemSound(int id) { } }
        class Handler : IMyHttpClientHandler { public HttpClientHandler GetHttpClientHandler() => new HttpClientHandler(); }
        class Browser : IBrowser { public Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default) => throw new NotSupportedException(); }

        /// <summary>
        /// Binds each platform interface to a minimal class: fixed version and build strings,
        /// location services always on, a silent sound, a plain HttpClientHandler, and a browser
        /// that throws if a sign-in is ever attempted.
        /// </summary>
        public override void Load()
        {
            Bind<IAppVersionAndBuild>().To<Version>();
            Bind<ILocationServicesManager>().To<Location>();
            Bind<ISystemSound>().To<Sound>();
            Bind<IMyHttpClientHandler>().To<Handler>();
            Bind<IBrowser>().To<Browser>();
        }
    }

    public class AppModuleTests
    {
        [Theory]
        [InlineData("Batch Mode", typeof(AssetRepository), typeof(LocationRepository))]
        [InlineData("Web Services", typeof(TellaVio.Client.AssetClient), typeof(TellaVio.Client.LocationClient))]
        public void EveryBindingResolvesInEachConnectionMode(string mode, Type assetRepository, Type locationRepository)
        {
            // A fresh in-memory store for each case keeps one mode's settings from carrying into
            // the other.
            Settings.Store = new MemorySettingsStore();
            Settings.ConnectionMode = mode;
            App.ServiceOptions = new ServiceOptions { BaseUrl = "http://127.0.0.1:5000" };
            App.AuthToken = new AuthToken();

            var kernel = new StandardKernel(new NinjectSettings { LoadExtensions = false }, new AppModule(new Context()));
            // The bindings are captured before HostModule loads. Only the app module's own
            // bindings, minus the kernel's self-binding, are checked. The host bindings exist only
            // so those services can be injected.
            var appBindings = kernel.GetBindings().Where(b => b.Service != typeof(IKernel)).ToList();
            kernel.Load(new HostModule());

            foreach (var binding in appBindings)
                Assert.NotNull(kernel.Get(binding.Service, binding.Name));

            Assert.IsType(assetRepository, kernel.Get<IAssetRepository>());
            Assert.IsType(locationRepository, kernel.Get<ILocationRepository>());
            Assert.IsType<CS108>(kernel.Get<IScanner>("CS108"));
            // Two resolutions returning the same instance shows that the scan modes view model is
            // bound in a scope that shares one object.
            Assert.Same(kernel.Get<TellaVio.Handheld.ViewModels.ScanModesViewModel>(), kernel.Get<TellaVio.Handheld.ViewModels.ScanModesViewModel>());
        }
    }
}
