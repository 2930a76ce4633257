using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs.Extensions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace TellaVio.Web.Controllers;

/// <summary>Commands queued for tags and readers (002 QueuedCommandClient, ServiceName "QueuedCommand").</summary>
[Route("api/[controller]")]
public class QueuedCommandController : BaseController<QueuedCommand>
{
    IQueuedCommandRepository myRepo;

    public QueuedCommandController(IQueuedCommandRepository repo) : base(repo)
    {
        myRepo = repo;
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
