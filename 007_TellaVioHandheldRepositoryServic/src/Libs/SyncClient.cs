using System;
using System.Threading.Tasks;
using TellaVio.Client;
using TellaVio.Client.Libs;

namespace TellaVio.HandheldRepository.Libs
{
    /// <summary>
    /// Fetches the handheld database that the server builds for a sync (BatchSyncDownload "On
    /// Server"): a zip holding the SQLite file, sent base64-encoded.
    /// </summary>
    public class SyncClient : EntityClient<object>
    {
        public SyncClient(ServiceOptions serviceOptions, AuthToken authToken) : base(serviceOptions, authToken)
        {
        }

        public async Task<byte[]> GetSyncedData()
        {
            var data = await DoGet<string>("Sync", "SyncedData").ConfigureAwait(false);
            return Convert.FromBase64String(data);
        }
    }
}
