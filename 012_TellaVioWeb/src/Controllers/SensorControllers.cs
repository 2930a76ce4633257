/*
 * Serves sensor readings and sensor statistics. Each has a singular controller that adds a read of
 * the last record for an asset, and a plural controller that adds deletion of old records and
 * reads by ValleVik id. The readings side also offers a count and a list over a number of days for
 * a vtagpositiontype, and readings within a number of hours. Reads keyed by asset id pass no
 * company id, while the ValleVik, history and hours reads pass the caller's possibly null company
 * id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Entities.Libs;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs.Extensions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace TellaVio.Web.Controllers;

/// <summary>What the tags report (002 SensorReadingClient).</summary>
[Route("api/[controller]")]
public class SensorReadingController : BaseController<SensorReading>
{
    ISensorReadingRepository myRepo;

    public SensorReadingController(ISensorReadingRepository repo) : base(repo)
    {
        myRepo = repo;
    }

    [HttpGet("Last/{assetId:long}")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<SensorReading> GetLastByAssetId(long assetId)
    {
        // Only the asset id is passed; no company scope is applied in this controller.
        return await myRepo.GetLastByAssetId(assetId);
    }
}

[Route("api/[controller]")]
public class SensorReadingsController : BasesController<SensorReading>
{
    ISensorReadingRepository myRepo;

    public SensorReadingsController(ISensorReadingRepository repo) : base(repo)
    {
        myRepo = repo;
    }

    [HttpDelete("Old")]
    [Authorize(Policy = "Delete", AuthenticationSchemes = "Token")]
    public async Task DeleteOld()
    {
        // Nothing is passed here: what counts as old is decided in the repository, and no company
        // id limits the call.
        await myRepo.DeleteOld();
    }

    [HttpGet("ValleVik/{valleVikId}")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<List<SensorReading>> GetByValleVikId(string valleVikId)
    {
        // valleVikId is a string route segment with no constraint, unlike the long-typed asset
        // routes.
        return await myRepo.GetByValleVikId(this.GetCompanyID(), valleVikId);
    }

    [HttpGet("HistoryCountCounts")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<int> GetHistoryCountCounts([FromQuery] string vtagpositiontype, [FromQuery] int days)
    {
        // This returns a single int, while HistoryCounts below returns the ValleVikCount list for
        // the same vtagpositiontype and days.
        return await myRepo.GetHistoryCountCounts(this.GetCompanyID(), vtagpositiontype, days);
    }

    [HttpGet("HistoryCounts")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<List<ValleVikCount>> GetHistoryCounts([FromQuery] string vtagpositiontype, [FromQuery] int days)
    {
        return await myRepo.GetHistoryCounts(this.GetCompanyID(), vtagpositiontype, days);
    }

    [HttpGet("WithinHours")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<List<SensorReading>> GetWithinHoursById([FromQuery] int hours, [FromQuery] string valleVikId)
    {
        // hours and valleVikId come from the query string and reach the repository unchanged,
        // together with the company id.
        return await myRepo.GetWithinHoursById(this.GetCompanyID(), hours, valleVikId);
    }
}

/// <summary>The gateways' mesh statistics per tag (002 SensorStatClient).</summary>
[Route("api/[controller]")]
public class SensorStatController : BaseController<SensorStat>
{
    ISensorStatRepository myRepo;

    public SensorStatController(ISensorStatRepository repo) : base(repo)
    {
        myRepo = repo;
    }

    [HttpGet("Last/{assetId:long}")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<SensorStat> GetLastByAssetId(long assetId)
    {
        // This mirrors the reading lookup for statistics: it passes the asset id only, with no
        // company id.
        return await myRepo.GetLastByAssetId(assetId);
    }
}

[Route("api/[controller]")]
public class SensorStatsController : BasesController<SensorStat>
{
    ISensorStatRepository myRepo;

    public SensorStatsController(ISensorStatRepository repo) : base(repo)
    {
        myRepo = repo;
    }

    [HttpDelete("Old")]
    [Authorize(Policy = "Delete", AuthenticationSchemes = "Token")]
    public async Task DeleteOld()
    {
        await myRepo.DeleteOld();
    }

    [HttpGet("ValleVik/{valleVikId}")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<List<SensorStat>> GetByValleVikId(string valleVikId)
    {
        // This follows the same pattern as the readings' ValleVik read but returns SensorStat
        // records.
        return await myRepo.GetByValleVikId(this.GetCompanyID(), valleVikId);
    }
}
