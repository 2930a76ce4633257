/*
 * Tracks the servers that report in. A reporting server calls UpdateLastSeen with its name,
 * version and type, and clients read one status by name, all statuses, or the active ones. Both
 * controllers derive straight from Controller and pass the caller's company id, which may be null,
 * to each read and to the update; only DeleteOld takes none.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs.Extensions;
using TellaVio.Web.Libs.Filters;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace TellaVio.Web.Controllers;

/// <summary>The servers that report in, by name and type (002 ServerStatusClient).</summary>
[Route("api/[controller]")]
[ServiceFilter(typeof(ApiExceptionFilter))]
public class ServerStatusController : Controller
{
    private readonly IServerStatusRepository repository;

    public ServerStatusController(IServerStatusRepository repository)
    {
        this.repository = repository;
    }

    [HttpGet("Name/{name}")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<ServerStatus> GetByName(string name)
    {
        // The name comes from the route segment and is passed unchanged with the possibly null
        // company id.
        return await repository.GetByName(this.GetCompanyID(), name);
    }

    [HttpPut("LastSeen")]
    [Authorize(Policy = "Edit", AuthenticationSchemes = "Token")]
    public async Task UpdateLastSeen([FromQuery] string serverName, [FromQuery] string version, [FromQuery] string serverType)
    {
        // All three values come from the query string, and the company id goes along as is, null
        // included.
        await repository.UpdateLastSeen(this.GetCompanyID(), serverName, version, serverType);
    }
}

[Route("api/[controller]")]
[ServiceFilter(typeof(ApiExceptionFilter))]
public class ServerStatusesController : Controller
{
    private readonly IServerStatusRepository repository;

    public ServerStatusesController(IServerStatusRepository repository)
    {
        this.repository = repository;
    }

    [HttpGet]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<List<ServerStatus>> GetAll()
    {
        return await repository.GetAll(this.GetCompanyID());
    }

    [HttpGet("Active")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<List<ServerStatus>> GetActiveServers()
    {
        // What makes a server active is decided in the repository; this action only passes the
        // company id.
        return await repository.GetActiveServers(this.GetCompanyID());
    }

    [HttpDelete("Old")]
    [Authorize(Policy = "Delete", AuthenticationSchemes = "Token")]
    public async Task DeleteOld()
    {
        // No company id is passed, so the call is not limited to the caller's company here.
        await repository.DeleteOld();
    }
}
