/*
 * Groups five kinds of history. Each kind has a singular controller on the generic single-record
 * routes and a plural one on the generic list routes, plus lookups by asset or employee, report
 * queries and, for three kinds, DELETE Old. The added lookups and reports pass the caller's
 * company as a nullable value, while the added inserts require one. Employee location and GPS
 * history also get their own insert route at POST Id, built from query values rather than a body.
 */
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
        // Passes the route's asset id with the nullable company; there is no .Value here, so a
        // caller without a company reaches the repository with null.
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

[Route("api/[controller]")]
public class CheckoutHistoriesController : BasesController<CheckoutHistory>
{
    ICheckoutHistoryRepository myRepo;

    public CheckoutHistoriesController(ICheckoutHistoryRepository repo) : base(repo)
    {
        myRepo = repo;
    }

    [HttpGet("Asset/{assetId:long}")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<List<CheckoutHistory>> GetByAsset(long assetId)
    {
        return await myRepo.GetByAsset(this.GetCompanyID(), assetId);
    }

    [HttpGet("ReportCount")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<int> GetReportCount([FromQuery] string name, [FromQuery] string username)
    {
        // The two null arguments fill repository filters that this route does not read from the
        // query; name and username pass as sent, or null when omitted.
        return await myRepo.GetReportCount(this.GetCompanyID(), name, null, null, username);
    }

    [HttpGet("Report")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<List<CheckoutHistory>> GetReportItems([FromQuery] string name, [FromQuery] string username)
    {
        // Takes the same arguments as ReportCount, so the count and the returned items describe
        // the same filter.
        return await myRepo.GetReportItems(this.GetCompanyID(), name, null, null, username);
    }
}

/// <summary>When an employee was seen at a location and left it (002 EmployeeLocationHistoryClient).</summary>
[Route("api/[controller]")]
public class EmployeeLocationHistoryController : BaseController<EmployeeLocationHistory>
{
    IEmployeeLocationHistoryRepository myRepo;

    public EmployeeLocationHistoryController(IEmployeeLocationHistoryRepository repo) : base(repo)
    {
        myRepo = repo;
    }

    /// <summary>The client names the employee "assetId".</summary>
    [HttpPost("Id")]
    [Authorize(Policy = "Add", AuthenticationSchemes = "Token")]
    public async Task Insert([FromQuery] long assetId, [FromQuery] long locationId)
    {
        await myRepo.Insert(this.GetCompanyID().Value, assetId, locationId);
    }

    [HttpPut("TimeLeft")]
    [Authorize(Policy = "Edit", AuthenticationSchemes = "Token")]
    public async Task<int> UpdateTimeLeft([FromQuery] long assetId, [FromQuery] long locationId)
    {
        // Identified only by query values, like Insert, so the client sends no body; the
        // repository's int result is returned unchanged.
        return await myRepo.UpdateTimeLeft(this.GetCompanyID().Value, assetId, locationId);
    }
}

[Route("api/[controller]")]
public class EmployeeLocationHistoriesController : BasesController<EmployeeLocationHistory>
{
    IEmployeeLocationHistoryRepository myRepo;

    public EmployeeLocationHistoriesController(IEmployeeLocationHistoryRepository repo) : base(repo)
    {
        myRepo = repo;
    }

    [HttpGet("Employee/{employeeId:long}")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<List<EmployeeLocationHistory>> GetByEmployee(long employeeId)
    {
        return await myRepo.GetByEmployee(this.GetCompanyID(), employeeId);
    }

    [HttpGet("ReportCount")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<int> GetReportCount([FromQuery] bool groupByEmployee, [FromQuery] string firstName, [FromQuery] string lastName, [FromQuery] string email, [FromQuery] string location)
    {
        // groupByEmployee is a non-nullable bool, so omitting it binds false; the string filters
        // bind null when omitted.
        return await myRepo.GetReportCount(this.GetCompanyID(), groupByEmployee, firstName, lastName, email, location);
    }

    [HttpGet("Report")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<List<EmployeeLocationHistory>> GetReportItems([FromQuery] bool groupByEmployee, [FromQuery] string firstName, [FromQuery] string lastName, [FromQuery] string email, [FromQuery] string location)
    {
        // Takes exactly the ReportCount arguments, so the count matches these items.
        return await myRepo.GetReportItems(this.GetCompanyID(), groupByEmployee, firstName, lastName, email, location);
    }

    [HttpDelete("Old")]
    [Authorize(Policy = "Delete", AuthenticationSchemes = "Token")]
    public async Task DeleteOld()
    {
        // No company is passed, so the repository decides what is old and which rows it covers.
        await myRepo.DeleteOld();
    }
}

/// <summary>An asset's GPS positions (002 GpsLocationHistoryClient).</summary>
[Route("api/[controller]")]
public class GpsLocationHistoryController : BaseController<GpsLocationHistory>
{
    IGpsLocationHistoryRepository myRepo;

    public GpsLocationHistoryController(IGpsLocationHistoryRepository repo) : base(repo)
    {
        myRepo = repo;
    }

    [HttpPost("Id")]
    [Authorize(Policy = "Add", AuthenticationSchemes = "Token")]
    public async Task Insert([FromQuery] long assetId, [FromQuery] double latitude, [FromQuery] double longitude)
    {
        // Latitude and longitude are non-nullable doubles, so an omitted value binds as 0 instead
        // of failing; an omitted assetId likewise binds as 0.
        await myRepo.Insert(this.GetCompanyID().Value, assetId, latitude, longitude);
    }
}

[Route("api/[controller]")]
public class GpsLocationHistoriesController : BasesController<GpsLocationHistory>
{
    IGpsLocationHistoryRepository myRepo;

    public GpsLocationHistoriesController(IGpsLocationHistoryRepository repo) : base(repo)
    {
        myRepo = repo;
    }

    [HttpGet("Asset/{assetId:long}")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<List<GpsLocationHistory>> GetByAsset(long assetId)
    {
        return await myRepo.GetByAsset(this.GetCompanyID(), assetId);
    }

    [HttpGet("AssetCount/{assetId:long}")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<int> GetCountByAsset(long assetId)
    {
        // Returns only a count, using the same route shape and company handling as GetByAsset.
        return await myRepo.GetCountByAsset(this.GetCompanyID(), assetId);
    }

    [HttpGet("ReportCount")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<int> GetReportCount([FromQuery] bool groupByAsset, [FromQuery] string name, [FromQuery] string location, [FromQuery] string assetType,
        [FromQuery] string department, [FromQuery] string disposalStatus, [FromQuery] string checkinStatus, [FromQuery] bool? missing)
    {
        // missing is bool?, so three states reach the repository: true, false, or null when the
        // query omits it. groupByAsset is a plain bool and defaults to false.
        return await myRepo.GetReportCount(this.GetCompanyID(), groupByAsset, name, location, assetType, department, disposalStatus, checkinStatus, missing);
    }

    [HttpGet("Report")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<List<GpsLocationHistory>> GetReportItems([FromQuery] bool groupByAsset, [FromQuery] string name, [FromQuery] string location, [FromQuery] string assetType,
        [FromQuery] string department, [FromQuery] string disposalStatus, [FromQuery] string checkinStatus, [FromQuery] bool? missing)
    {
        // Passes the same arguments as ReportCount, so the count and the items agree.
        return await myRepo.GetReportItems(this.GetCompanyID(), groupByAsset, name, location, assetType, department, disposalStatus, checkinStatus, missing);
    }

    [HttpDelete("Old")]
    [Authorize(Policy = "Delete", AuthenticationSchemes = "Token")]
    public async Task DeleteOld()
    {
        // Like the other DeleteOld routes, it passes no company.
        await myRepo.DeleteOld();
    }
}
