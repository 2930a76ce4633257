using System;
using System.Linq;
using System.Threading.Tasks;
using TellaVio.Client.Interface;
using TellaVio.Entities;
using TellaVio.Entities.Libs;
using TellaVio.HandheldRepository.Libs;

namespace TellaVio.HandheldRepository.Services
{
    /// <summary>
    /// The server's settings as the last sync brought them down. The licence is checked by the
    /// server; the handheld only reports what it was given.
    /// </summary>
    public class ApplicationSettingRepository : RepositoryBase<ApplicationSetting>, IApplicationSettingRepository
    {
        public ApplicationSettingRepository(ISQLite connection, ISqlFormatter sqlFormatter) : base(connection, sqlFormatter)
        {
        }

        public override string[] SearchColumns => new string[0];
        public override string TableName => "applicationsetting";
        public override string DefaultOrderColumn => "id";
        public override string DefaultOrderDirection => "desc";
        public override string[] Columns => HandheldSchema.StoredProperties(typeof(ApplicationSetting))
            .Where(p => p.Name != "ID" && p.Name != "LastModified" && p.Name != "LastModifiedBy")
            .Select(p => HandheldSchema.SqlName(p.Name)).ToArray();

        /// <summary>The web application's version as of the last sync.</summary>
        public async Task<string> GetAppVersion() => (await GetMostRecent().ConfigureAwait(false))?.Version;

        /// <summary>With no licence key synced down the copy is an evaluation; a key's summary is the server's to give.</summary>
        public async Task<string> GetLicenseSummary()
        {
            var settings = await GetMostRecent().ConfigureAwait(false);
            if (string.IsNullOrWhiteSpace(settings?.LicenseKey))
                return "Evaluation Copy Limited to 50 assets.";
            throw new NotSupportedException("The licence summary is given by the server (Web Services mode)");
        }

        public Task AdvanceAssetNameSerial(int newSerial) => throw new NotSupportedException();
        public Task AdvanceAssetNameSerial() => throw new NotSupportedException();
        public Task<string> GetAuthenticationServer(string baseAddress) => throw new NotSupportedException();
        public Task<AuthenticationData> GetAuthenticationData(string baseAddress) => throw new NotSupportedException();
        public Task<bool> GetEvaluation() => throw new NotSupportedException();
        public Task<int> GetLicenseReaders() => throw new NotSupportedException();
        public Task<int> GetLicenseSeats() => throw new NotSupportedException();
        public Task UpdateLicense(string newLicense) => throw new NotSupportedException();
        public Task UpdateValleVikPositionReportingMode(string mode) => throw new NotSupportedException();
    }
}
