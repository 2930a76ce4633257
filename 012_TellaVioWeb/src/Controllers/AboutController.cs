/*
 * Serves read-only endpoints under api/About that return the database version, the application
 * version and a license summary, each fetched through the application-setting repository, with
 * exceptions passing through ApiExceptionFilter.
 */
using System.Threading.Tasks;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs.Extensions;
using TellaVio.Web.Libs.Filters;
using Microsoft.AspNetCore.Mvc;

namespace TellaVio.Web.Controllers;

[Route("api/[controller]")]
[ServiceFilter(typeof(ApiExceptionFilter))]
public class AboutController : Controller
{
    IApplicationSettingRepository myRepo;

    public AboutController(IApplicationSettingRepository repo)
    {
        myRepo = repo;
    }

    [HttpGet("DatabaseVersion")]
    public async Task<string> GetDatabaseVersion()
    {
        var companyId = this.GetCompanyID();
        // The database version is the Version of the most recent settings entry for the caller's
        // company ID, which GetCompanyID reads from the request.
        var lastSetting = await myRepo.GetMostRecent(companyId);
        return lastSetting.Version;
    }

    [HttpGet("AppVersion")]
    public async Task<string> GetAppVersion()
    {
        var version = await myRepo.GetAppVersion();
        return version;
    }

    /// <summary>
    /// Only this endpoint requires Token authentication; the two version endpoints carry no
    /// Authorize attribute.
    /// </summary>
    [HttpGet]
    [Route("LicenseSummary")]
    [Microsoft.AspNetCore.Authorization.Authorize(AuthenticationSchemes = "Token")]
    public async Task<string> LastObservedTime()
    {
        var companyId = this.GetCompanyID();
        var result = await myRepo.GetLicenseSummary(companyId);
        return result;
    }
}
