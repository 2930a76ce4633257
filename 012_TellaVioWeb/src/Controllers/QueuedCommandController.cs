using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs.Caching;
using TellaVio.Web.Libs.Extensions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace TellaVio.Web.Controllers;

/// <summary>Commands queued for tags and readers (002 QueuedCommandClient, ServiceName "QueuedCommand").</summary>
[Route("api/[controller]")]
public class QueuedCommandController : BaseController<QueuedCommand>
{
    IQueuedCommandRepository myRepo;
    private readonly IDataCache dataCache;

    public QueuedCommandController(IQueuedCommandRepository repo, IDataCache dataCache) : base(repo)
    {
        myRepo = repo;
        this.dataCache = dataCache;
    }

    public override async Task<long> Insert([FromBody] QueuedCommand t, [FromQuery] string madeBy)
    {
        return await HandToConnectedReader(await base.Insert(t, madeBy));
    }

    /// <summary>
    /// A stored command whose reader is connected goes to the cache that CommandWorker drains; a
    /// reader that connects later loads its stored commands itself.
    /// </summary>
    protected async Task<long> HandToConnectedReader(long id)
    {
        var command = await myRepo.Get(this.GetCompanyID(), id);
        if (command?.ReaderID != null && dataCache.GetConnectedMqttClients().Exists(p => p.Reader.ID == command.ReaderID))
        {
            await dataCache.AddQueuedCommand(command.ReaderID.Value, command);
        }
        return id;
    }

    [HttpPut("LastAttempt/{queuedCommandId:long}")]
    [Authorize(Policy = "Edit", AuthenticationSchemes = "Token")]
    public async Task UpdateLastAttempt(long queuedCommandId, [FromQuery] bool incrementRetry, [FromQuery] string message)
    {
        await myRepo.UpdateLastAttempt(this.GetCompanyID().Value, queuedCommandId, incrementRetry, message);
    }

    [HttpPut("Status")]
    [Authorize(Policy = "Edit", AuthenticationSchemes = "Token")]
    public async Task UpdateStatus([FromQuery] long id, [FromQuery] string status, [FromQuery] string reason)
    {
        await myRepo.UpdateStatus(this.GetCompanyID().Value, id, status, reason);
    }
}

[Route("api/[controller]")]
public class QueuedCommandsController : BasesController<QueuedCommand>
{
    IQueuedCommandRepository myRepo;

    public QueuedCommandsController(IQueuedCommandRepository repo) : base(repo)
    {
        myRepo = repo;
    }

    [HttpGet("QueuedByAms")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<List<QueuedCommand>> GetQueuedCommandsByAms([FromQuery] string amsName, [FromQuery] DateTimeOffset lastChecked)
    {
        return await myRepo.GetQueuedCommandsByAms(amsName, lastChecked, this.GetCompanyID());
    }

    [HttpGet("RetryByAms")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<List<QueuedCommand>> GetRetryCommandsByAms([FromQuery] string amsName)
    {
        return await myRepo.GetRetryCommandsByAms(amsName, this.GetCompanyID());
    }

    [HttpPut("UpdateFailures")]
    [Authorize(Policy = "Edit", AuthenticationSchemes = "Token")]
    public async Task UpdateFailures()
    {
        await myRepo.UpdateFailures(this.GetCompanyID().Value);
    }
}
