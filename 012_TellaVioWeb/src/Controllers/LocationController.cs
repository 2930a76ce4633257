/*
 * Keeps cached location data in step with location writes. Single updates and deletes, and bulk
 * deletes, run the generic repository action first and then evict each affected id from
 * IDataCache; Insert is not overridden. The other routes look up a location by name or RFID tag,
 * filter locations by inventory age and site, and list the sites.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs.Caching;
using TellaVio.Web.Libs.Extensions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace TellaVio.Web.Controllers;

/// <summary>
/// Locations (002 LocationClient); a change reaches the cached copy the tag workers place assets by.
/// </summary>
[Route("api/[controller]")]
public class LocationController : BaseController<Location>
{
    ILocationRepository myRepo;
    private readonly IDataCache dataCache;

    public LocationController(ILocationRepository repo, IDataCache dataCache) : base(repo)
    {
        myRepo = repo;
        this.dataCache = dataCache;
    }

    public override async Task Update([FromBody] Location t, [FromQuery] string madeBy)
    {
        await base.Update(t, madeBy);
        // The entry is evicted rather than rewritten with t; t.ID.Value throws
        // InvalidOperationException when the body has no ID.
        await dataCache.DeleteLocation(t.ID.Value);
    }

    public override async Task Delete(long id, [FromQuery] string madeBy)
    {
        await base.Delete(id, madeBy);
        await dataCache.DeleteLocation(id);
    }

    [HttpGet("Name")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<Location> GetByName([FromQuery] string name)
    {
        // The name and RFID lookups unwrap the company with .Value, so they require a company and
        // return a single Location.
        return await myRepo.GetByName(this.GetCompanyID().Value, name);
    }

    [HttpGet("RfidTag/{rfidTag}")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<Location> GetByRfidTag(string rfidTag)
    {
        return await myRepo.GetByRfidTag(this.GetCompanyID().Value, rfidTag);
    }
}

[Route("api/[controller]")]
public class LocationsController : BasesController<Location>
{
    ILocationRepository myRepo;
    private readonly IDataCache dataCache;

    public LocationsController(ILocationRepository repo, IDataCache dataCache) : base(repo)
    {
        myRepo = repo;
        this.dataCache = dataCache;
    }

    public override async Task Delete([FromQuery] long[] ids, [FromQuery] string madeBy)
    {
        await base.Delete(ids, madeBy);
        // Evictions run in the order of ids, and only after the bulk delete has returned without
        // throwing.
        foreach (var id in ids)
        {
            await dataCache.DeleteLocation(id);
        }
    }

    [HttpGet("Inventory")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<List<Location>> GetByInventory([FromQuery] int? daysSinceInventory, [FromQuery] string site, [FromQuery] string search)
    {
        // daysSinceInventory is int?, so omitting it passes null rather than 0; site and search
        // likewise bind null when absent.
        return await myRepo.GetByInventory(this.GetCompanyID().Value, daysSinceInventory, site, search);
    }

    [HttpGet("Sites")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<List<string>> GetSites()
    {
        // Listing sites is the only read in this controller that passes the nullable company
        // unchanged.
        return await myRepo.GetSites(this.GetCompanyID());
    }
}
