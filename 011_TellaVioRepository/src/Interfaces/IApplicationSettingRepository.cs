/*
 * Reads application settings and license figures and updates per-company values, on top of
 * IRepository<ApplicationSetting>.
 */
using TellaVio.Entities;
using TellaVio.Entities.Libs;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;

namespace TellaVio.Repository.Interfaces
{
    /// <summary>
    /// The calls of ApplicationSettingRepository, declared from its public methods.
    /// </summary>
    public interface IApplicationSettingRepository : IRepository<ApplicationSetting>
    {
        Task<string> GetAppVersion();
        Task<bool> GetEvaluation();
        Task<bool> ExtraReaderSeatsAvailable();
        Task<int> GetLicenseSeats();
        Task<int> GetLicenseReaders();
        Task<int> GetLicenseTenants();
        /// <summary>
        /// The company ID is nullable here, while each update call below requires a company.
        /// </summary>
        Task<string> GetLicenseSummary(long? companyId);
        Task UpdateLicense(long companyId, string newLicense);
        Task UpdateValleVikPositionReportingMode(long companyId, string mode);
        /// <summary>
        /// Two overloads: one takes only the company, the other also a newSerial to set.
        /// </summary>
        Task AdvanceAssetNameSerial(long companyId);
        Task AdvanceAssetNameSerial(long companyId, int newSerial);
    }
}
