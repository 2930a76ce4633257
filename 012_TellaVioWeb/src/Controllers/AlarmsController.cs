/*
 * Adds two endpoints to the generic bulk alarm controller: a Delete-policy call that removes old
 * alarms through the repository, and a query for popup alarms in the caller's company.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs.Caching;
using TellaVio.Web.Libs.Extensions;
using TellaVio.Web.Libs.Filters;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace TellaVio.Web.Controllers;

[Route("api/[controller]")]
public class AlarmsController : BasesController<Alarm>
{
    readonly IAlarmRepository myRepo;

    public AlarmsController(IAlarmRepository repo) : base(repo)
    {
        myRepo = repo;
    }

    /// <summary>
    /// Needs Token authentication and the "Delete" policy. Which alarms count as old is left to the
    /// repository.
    /// </summary>
    [HttpDelete("Old")]
    [Authorize(Policy = "Delete", AuthenticationSchemes = "Token")]
    public async Task DeleteOld()
    {
        await myRepo.DeleteOld();
    }

    [HttpGet("Popup")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<List<Alarm>> GetPopups([FromQuery] int afterID)
    {
        var companyId = this.GetCompanyID();
        var result = await myRepo.GetPopupAlarms(companyId.Value, afterID);
        return result;
    }
}
