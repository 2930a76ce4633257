/*
 * Queues commands for tags and readers, and pushes each new command into the data cache at once
 * when its reader has a live MQTT connection. Every insert path stores the command through the
 * repository first and then passes the new id through HandToConnectedReader, which reloads the
 * command to learn its ReaderID. The paths are the overridden Insert and the Run posts. The plural
 * controller lists commands queued or due for retry for a named service, and triggers a failure
 * update for the caller's company.
 */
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
    /// <summary>
    /// The cache is read for the connected MQTT clients and written with the per-reader queued
    /// commands.
    /// </summary>
    private readonly IDataCache dataCache;

    public QueuedCommandController(IQueuedCommandRepository repo, IDataCache dataCache) : base(repo)
    {
        myRepo = repo;
        this.dataCache = dataCache;
    }

    /// <summary>
    /// The base insert must finish first, because HandToConnectedReader reloads the command by the
    /// id that the insert returns.
    /// </summary>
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
        // The command is reloaded instead of the posted body being used, so the Run posts, which
        // get only an id back from the repository, take the same path. The ReaderID is whatever
        // the repository stored. GetCompanyID may be null here and is passed on as is.
        var command = await myRepo.Get(this.GetCompanyID(), id);
        // The push is skipped when the reload finds nothing, when the command has no ReaderID, or
        // when no connected client has that reader. For example, a command for reader 7 is pushed
        // only if some connected client's Reader.ID is 7.
        if (command?.ReaderID != null && dataCache.GetConnectedMqttClients().Exists(p => p.Reader.ID == command.ReaderID))
        {
            await dataCache.AddQueuedCommand(command.ReaderID.Value, command);
        }
        // The same id comes back whether or not the command was pushed, so the caller cannot tell
        // from the result which path was taken.
        return id;
    }

    [HttpPut("LastAttempt/{queuedCommandId:long}")]
    [Authorize(Policy = "Edit", AuthenticationSchemes = "Token")]
    public async Task UpdateLastAttempt(long queuedCommandId, [FromQuery] bool incrementRetry, [FromQuery] string message)
    {
        // This needs a caller with a company, because .Value throws InvalidOperationException when
        // GetCompanyID returns null. incrementRetry and message reach the repository unchanged.
        await myRepo.UpdateLastAttempt(this.GetCompanyID().Value, queuedCommandId, incrementRetry, message);
    }

    [HttpPut("Status")]
    [Authorize(Policy = "Edit", AuthenticationSchemes = "Token")]
    public async Task UpdateStatus([FromQuery] long id, [FromQuery] string status, [FromQuery] string reason)
    {
        // status and reason go to the repository as the raw query strings; the caller must have a
        // company id.
        await myRepo.UpdateStatus(this.GetCompanyID().Value, id, status, reason);
    }

    // The Run posts queue one command each through the repository's Run methods; like Insert,
    // each new command goes on to its reader when that reader is connected.

    [HttpPost("Activate")]
    [Authorize(Policy = "Add", AuthenticationSchemes = "Token")]
    public async Task<long> RunActivate([FromQuery] string tagID)
    {
        // The repository stores the new command and returns its id, which then goes through
        // HandToConnectedReader. The reader to push to comes from the stored command, not from
        // this request.
        return await HandToConnectedReader(await myRepo.RunActivate(this.GetCompanyID().Value, tagID));
    }

    [HttpPost("ResetTag")]
    [Authorize(Policy = "Add", AuthenticationSchemes = "Token")]
    public async Task<long> RunResetTag([FromQuery] string tagID)
    {
        return await HandToConnectedReader(await myRepo.RunResetTag(this.GetCompanyID().Value, tagID));
    }

    [HttpPost("ResetNetwork")]
    [Authorize(Policy = "Add", AuthenticationSchemes = "Token")]
    public async Task<long> RunResetNetwork([FromQuery] long readerId)
    {
        // Reader-targeted posts take a readerId instead of a tagID, yet the push still depends on
        // the ReaderID stored on the new command.
        return await HandToConnectedReader(await myRepo.RunResetNetwork(this.GetCompanyID().Value, readerId));
    }

    [HttpPost("DwellTime")]
    [Authorize(Policy = "Add", AuthenticationSchemes = "Token")]
    public async Task<long> RunDwellTime([FromQuery] string tagID, [FromQuery] int dwellTime)
    {
        return await HandToConnectedReader(await myRepo.RunDwellTime(this.GetCompanyID().Value, tagID, dwellTime));
    }

    [HttpPost("GetPosition")]
    [Authorize(Policy = "Add", AuthenticationSchemes = "Token")]
    public async Task<long> RunGetPosition([FromQuery] string tagID)
    {
        return await HandToConnectedReader(await myRepo.RunGetPosition(this.GetCompanyID().Value, tagID));
    }

    [HttpPost("SetAccelSensor")]
    [Authorize(Policy = "Add", AuthenticationSchemes = "Token")]
    public async Task<long> RunSetAccelSensor([FromQuery] string tagID, [FromQuery] bool enabled)
    {
        return await HandToConnectedReader(await myRepo.RunSetAccelSensor(this.GetCompanyID().Value, tagID, enabled));
    }

    [HttpPost("SetAlgorithmType")]
    [Authorize(Policy = "Add", AuthenticationSchemes = "Token")]
    public async Task<long> RunSetAlgorithmType([FromQuery] string tagID, [FromQuery] string algorithmType, [FromQuery] double? tuning, [FromQuery] int? maxFloor, [FromQuery] int? minFloor)
    {
        // tuning, maxFloor and minFloor are nullable, so they bind to null when they are left out
        // of the query string; all of them are passed on unchanged.
        return await HandToConnectedReader(await myRepo.RunSetAlgorithmType(this.GetCompanyID().Value, tagID, algorithmType, tuning, maxFloor, minFloor));
    }

    [HttpPost("SetPosition")]
    [Authorize(Policy = "Add", AuthenticationSchemes = "Token")]
    public async Task<long> RunSetPosition([FromQuery] string tagID, [FromQuery] decimal x, [FromQuery] decimal y, [FromQuery] int z)
    {
        return await HandToConnectedReader(await myRepo.RunSetPosition(this.GetCompanyID().Value, tagID, x, y, z));
    }

    [HttpPost("SetReportingInterval")]
    [Authorize(Policy = "Add", AuthenticationSchemes = "Token")]
    public async Task<long> RunSetReportingInterval([FromQuery] long readerId, [FromQuery] string interval)
    {
        return await HandToConnectedReader(await myRepo.RunSetReportingInterval(this.GetCompanyID().Value, readerId, interval));
    }

    [HttpPost("SetSecurityMode")]
    [Authorize(Policy = "Add", AuthenticationSchemes = "Token")]
    public async Task<long> RunSetSecurityMode([FromQuery] long readerId, [FromQuery] bool securityMode, [FromQuery] int thresholdDbm)
    {
        return await HandToConnectedReader(await myRepo.RunSetSecurityMode(this.GetCompanyID().Value, readerId, securityMode, thresholdDbm));
    }

    [HttpPost("SetThreshold")]
    [Authorize(Policy = "Add", AuthenticationSchemes = "Token")]
    public async Task<long> RunSetThreshold([FromQuery] string tagID, [FromQuery] string thresholdType, [FromQuery] decimal threshold, [FromQuery] int duration)
    {
        return await HandToConnectedReader(await myRepo.RunSetThreshold(this.GetCompanyID().Value, tagID, thresholdType, threshold, duration));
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

    /// <summary>
    /// lastChecked binds from the query as a DateTimeOffset. The company id may be null here and is
    /// passed on as is, unlike UpdateFailures below.
    /// </summary>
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
        // Only the service name and the possibly null company id are passed; unlike the queued
        // list, there is no time bound.
        return await myRepo.GetRetryCommandsByAms(amsName, this.GetCompanyID());
    }

    [HttpPut("UpdateFailures")]
    [Authorize(Policy = "Edit", AuthenticationSchemes = "Token")]
    public async Task UpdateFailures()
    {
        // This passes only the caller's company id, which must be present, or .Value throws.
        await myRepo.UpdateFailures(this.GetCompanyID().Value);
    }
}
