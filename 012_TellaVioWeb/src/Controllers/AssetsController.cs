/*
 * Serves api/Assets with the list routes inherited from BasesController<Asset> and four asset
 * lookups. Each lookup passes the caller's company from GetCompanyID, together with route or query
 * values, to IAssetRepository.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs.Extensions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace TellaVio.Web.Controllers;

/// <summary>Asset lists (002 AssetClient, ServicesName "Assets").</summary>
[Route("api/[controller]")]
public class AssetsController : BasesController<Asset>
{
    /// <summary>
    /// The asset interface is kept separately because the base class holds only a private
    /// IRepository&lt;Asset&gt;, which lacks these lookups.
    /// </summary>
    IAssetRepository myRepo;

    public AssetsController(IAssetRepository repo) : base(repo)
    {
        myRepo = repo;
    }

    [HttpGet("Location/{locationId:long}")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<List<Asset>> GetByLocation(long locationId)
    {
        return await myRepo.GetByLocation(this.GetCompanyID(), locationId);
    }

    [HttpGet("Maintenance")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<List<Asset>> GetByMaintenance([FromQuery] string search, [FromQuery] DateTimeOffset? startDate, [FromQuery] DateTimeOffset? endDate)
    {
        // The two null arguments fill repository parameters that this route does not expose; only
        // search and the optional date range come from the query.
        return await myRepo.GetByMaintenance(this.GetCompanyID(), search, null, null, startDate, endDate);
    }

    [HttpGet("RfidTags")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<List<Asset>> GetByRfidTags([FromQuery] string[] rfidTags)
    {
        // Unlike the other lookups here, this one unwraps the company with .Value, so a caller
        // with no company gets InvalidOperationException instead of a null company being passed
        // on.
        return await myRepo.GetByRfidTags(this.GetCompanyID().Value, rfidTags);
    }

    [HttpGet("CheckedOut/{username}")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<List<Asset>> GetCheckedOutByUsername(string username)
    {
        return await myRepo.GetCheckedOutByUsername(this.GetCompanyID(), username);
    }
}
