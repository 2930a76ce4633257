/*
 * Exposes map sites and map areas over HTTP in pairs: each singular controller derives from
 * BaseController for one record, each plural one from BasesController for lists, and every
 * constructor hands its repository to that base. The map-area pair also keeps the repository typed
 * as IMapAreaRepository so it can reach two extra reads, an area's image by id and the areas of
 * one site, both under the Token scheme.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Repository.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace TellaVio.Web.Controllers;

/// <summary>Map sites (002 MapSiteClient).</summary>
[Route("api/[controller]")]
public class MapSiteController : BaseController<MapSite>
{
    public MapSiteController(IMapSiteRepository repo) : base(repo)
    {
    }
}

[Route("api/[controller]")]
public class MapSitesController : BasesController<MapSite>
{
    public MapSitesController(IMapSiteRepository repo) : base(repo)
    {
    }
}

/// <summary>The drawn areas of a map site and their images (002 MapAreaClient).</summary>
[Route("api/[controller]")]
public class MapAreaController : BaseController<MapArea>
{
    /// <summary>
    /// The same instance the base receives, kept with its narrower interface so GetImage can reach
    /// it.
    /// </summary>
    IMapAreaRepository myRepo;

    public MapAreaController(IMapAreaRepository repo) : base(repo)
    {
        myRepo = repo;
    }

    [HttpGet("Image/{mapAreaId:long}")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<string> GetImage(long mapAreaId)
    {
        // Only the area id is passed on; no company id from the caller is added here.
        return await myRepo.GetImage(mapAreaId);
    }
}

[Route("api/[controller]")]
public class MapAreasController : BasesController<MapArea>
{
    IMapAreaRepository myRepo;

    public MapAreasController(IMapAreaRepository repo) : base(repo)
    {
        myRepo = repo;
    }

    [HttpGet("Site/{siteId:long}")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<List<MapArea>> GetBySite(long siteId)
    {
        return await myRepo.GetBySite(siteId);
    }
}
