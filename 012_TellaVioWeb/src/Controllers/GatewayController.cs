/*
 * Receives batches of gateway reports and adds each item to IDataCache, with one PUT route per
 * report kind and no database call here. All five actions follow the same pattern: a null array
 * counts as an empty batch, each item's CompanyID is set from the caller where possible, and items
 * are added one at a time in array order.
 */
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Web.Libs.Caching;
using TellaVio.Web.Libs.Extensions;
using TellaVio.Web.Libs.Filters;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace TellaVio.Web.Controllers;

/// <summary>
/// What a reader service uploads from its gateways (002 ReaderClient, resource "Gateway"): each
/// report goes, in the caller's company, to the cache queue its worker drains (TagMovementWorker,
/// AlarmIndicationWorker, SensorReadingWorker, SensorStatWorker, SecurityIndicationWorker).
/// </summary>
[Route("api/[controller]")]
[ServiceFilter(typeof(ApiExceptionFilter))]
public class GatewayController : Controller
{
    private readonly IDataCache dataCache;

    public GatewayController(IDataCache dataCache)
    {
        this.dataCache = dataCache;
    }

    [HttpPut("TagMovements")]
    [Authorize(Policy = "Edit", AuthenticationSchemes = "Token")]
    public async Task AddTagMovements([FromBody] TagMovement[] tagMovements)
    {
        // If the bound array is null, the loop runs over an empty array, so it runs zero times and
        // the call returns without queuing anything.
        foreach (var tagMovement in tagMovements ?? new TagMovement[0])
        {
            // The caller's company always wins; the item's own CompanyID survives only when
            // GetCompanyID returns null. For example, a caller of company 5 sending an item marked
            // 9 queues it as 5.
            tagMovement.CompanyID = this.GetCompanyID() ?? tagMovement.CompanyID;
            // Each add is awaited before the next, so if one throws, the items before it are
            // already queued and the ones after it are not.
            await dataCache.AddTagMovement(tagMovement);
        }
    }

    [HttpPut("Alarms")]
    [Authorize(Policy = "Edit", AuthenticationSchemes = "Token")]
    public async Task AddAlarmIndications([FromBody] AlarmIndication[] alarmIndications)
    {
        foreach (var alarmIndication in alarmIndications ?? new AlarmIndication[0])
        {
            // Same company rule as for tag movements; the alarm, sensor reading, sensor statistic
            // and security indication routes below repeat it.
            alarmIndication.CompanyID = this.GetCompanyID() ?? alarmIndication.CompanyID;
            await dataCache.AddAlarmIndication(alarmIndication);
        }
    }

    [HttpPut("SensorReadings")]
    [Authorize(Policy = "Edit", AuthenticationSchemes = "Token")]
    public async Task AddSensorReadings([FromBody] SensorReading[] sensorReadings)
    {
        foreach (var sensorReading in sensorReadings ?? new SensorReading[0])
        {
            sensorReading.CompanyID = this.GetCompanyID() ?? sensorReading.CompanyID;
            await dataCache.AddSensorReading(sensorReading);
        }
    }

    [HttpPut("SensorStatistics")]
    [Authorize(Policy = "Edit", AuthenticationSchemes = "Token")]
    public async Task AddSensorStatistics([FromBody] SensorStat[] sensorStats)
    {
        foreach (var sensorStat in sensorStats ?? new SensorStat[0])
        {
            sensorStat.CompanyID = this.GetCompanyID() ?? sensorStat.CompanyID;
            await dataCache.AddSensorStat(sensorStat);
        }
    }

    [HttpPut("SecurityIndications")]
    [Authorize(Policy = "Edit", AuthenticationSchemes = "Token")]
    public async Task AddSecurityIndications([FromBody] SecurityIndication[] securityIndications)
    {
        foreach (var securityIndication in securityIndications ?? new SecurityIndication[0])
        {
            securityIndication.CompanyID = this.GetCompanyID() ?? securityIndication.CompanyID;
            await dataCache.AddSecurityIndication(securityIndication);
        }
    }
}
