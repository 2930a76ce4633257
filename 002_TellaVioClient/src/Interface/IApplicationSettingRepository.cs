/*
 * Extends the shared ApplicationSetting record calls with asynchronous getters and setters for
 * single settings and licence figures.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Entities.Libs;

namespace TellaVio.Client.Interface
{
    /// <summary>
    /// Server-wide settings, licence and authentication details (ApplicationSettingClient).
    /// </summary>
    public interface IApplicationSettingRepository : IRepository<ApplicationSetting>
    {
        /// <summary>
        /// Overloads: one takes the new serial as an int, the other takes none.
        /// </summary>
        Task AdvanceAssetNameSerial(int newSerial);
        Task AdvanceAssetNameSerial();
        /// <summary>
        /// Both lookups take a base address string, returning either a string or
        /// AuthenticationData.
        /// </summary>
        Task<string> GetAuthenticationServer(string baseAddress);
        Task<AuthenticationData> GetAuthenticationData(string baseAddress);
        Task<string> GetAppVersion();
        Task<bool> GetEvaluation();
        Task<int> GetLicenseReaders();
        Task<int> GetLicenseSeats();
        Task<string> GetLicenseSummary();
        Task UpdateLicense(string newLicense);
        Task UpdateValleVikPositionReportingMode(string mode);
    }
}
