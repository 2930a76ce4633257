using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs.Extensions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace TellaVio.Web.Controllers;

/// <summary>An asset's maintenance records (002 MaintenanceHistoryClient).</summary>
[Route("api/[controller]")]
public class MaintenanceHistoryController : BaseController<MaintenanceHistory>
{
    public MaintenanceHistoryController(IMaintenanceHistoryRepository repo) : base(repo)
    {
    }
}

[Route("api/[controller]")]
public class MaintenanceHistoriesController : BasesController<MaintenanceHistory>
{
    IMaintenanceHistoryRepository myRepo;

    public MaintenanceHistoriesController(IMaintenanceHistoryRepository repo) : base(repo)
    {
        myRepo = repo;
    }

    [HttpGet("Asset/{assetId:long}")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<List<MaintenanceHistory>> GetByAsset(long assetId)
    {
        return await myRepo.GetByAsset(this.GetCompanyID(), assetId);
    }
}

/// <summary>Where an asset has been (002 LocationHistoryClient).</summary>
[Route("api/[controller]")]
public class LocationHistoryController : BaseController<LocationHistory>
{
    public LocationHistoryController(ILocationHistoryRepository repo) : base(repo)
    {
    }
}

[Route("api/[controller]")]
public class LocationHistoriesController : BasesController<LocationHistory>
{
    ILocationHistoryRepository myRepo;

    public LocationHistoriesController(ILocationHistoryRepository repo) : base(repo)
    {
        myRepo = repo;
    }

    [HttpGet("Asset/{assetId:long}")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<List<LocationHistory>> GetByAsset(long assetId)
    {
        return await myRepo.GetByAsset(this.GetCompanyID(), assetId);
    }
}

/// <summary>Check-outs and check-ins the handheld records (002 CheckoutHistoryClient).</summary>
[Route("api/[controller]")]
public class CheckoutHistoryController : BaseController<CheckoutHistory>
{
    public CheckoutHistoryController(ICheckoutHistoryRepository repo) : base(repo)
    {
    }
}
