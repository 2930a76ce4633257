using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TellaVio.Client.Interface;
using TellaVio.Entities;
using TellaVio.Handheld.Services;

namespace TellaVio.Handheld.Libs
{
    /// <summary>A gateway that answered the last check, with the address and credentials to reach it.</summary>
    public class OnlineGateway
    {
        public OnlineGateway(Reader reader) { Reader = reader; }
        public Reader Reader { get; }
        public string IpAddress => Reader.IpAddress;
        public string Username => Reader.Username;
        public string Password => Reader.Password;
    }

    /// <summary>
    /// Keeps the list of gateways that answer: every minute it asks each stored gateway whether it
    /// can be reached.
    /// </summary>
    public class GatewayMonitor
    {
        public static readonly TimeSpan Interval = TimeSpan.FromMinutes(1);

        private readonly IReaderRepository readerRepository;
        private readonly IGatewayService gatewayService;
        private Timer timer;

        public GatewayMonitor(IReaderRepository readerRepository, IGatewayService gatewayService)
        {
            this.readerRepository = readerRepository;
            this.gatewayService = gatewayService;
        }

        public List<OnlineGateway> OnlineGateways { get; private set; } = new List<OnlineGateway>();

        /// <summary>Starts the checks; checkNow runs the first one before returning.</summary>
        public async Task Start(bool checkNow)
        {
            Stop();
            if (checkNow)
                await Check().ConfigureAwait(false);
            timer = new Timer(async _ => await Check().ConfigureAwait(false), null, Interval, Interval);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }

        /// <summary>Errors leave the list as it was.</summary>
        public async Task Check()
        {
            try
            {
                var online = new List<OnlineGateway>();
                foreach (var reader in await readerRepository.GetGateways().ConfigureAwait(false))
                {
                    if (string.IsNullOrWhiteSpace(reader.IpAddress)) continue;
                    bool up;
                    try { up = await gatewayService.TestConnection(reader.IpAddress, reader.Username, reader.Password).ConfigureAwait(false); }
                    catch (Exception) { up = false; }
                    if (up) online.Add(new OnlineGateway(reader));
                }
                OnlineGateways = online;
            }
            catch (Exception)
            {
            }
        }
    }
}
