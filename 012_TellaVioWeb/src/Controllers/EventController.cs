/*
 * Exposes tag events through the generic single-record and list routes, adding only DELETE
 * api/Events/Old. That route calls the repository's DeleteOld with no company, so the repository
 * sets both what counts as old and its scope.
 */
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Repository.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace TellaVio.Web.Controllers;

/// <summary>Tag events (002 EventClient, ServiceName "Event").</summary>
[Route("api/[controller]")]
public class EventController : BaseController<Event>
{
    public EventController(IEventRepository repo) : base(repo)
    {
    }
}

[Route("api/[controller]")]
public class EventsController : BasesController<Event>
{
    readonly IEventRepository myRepo;

    public EventsController(IEventRepository repo) : base(repo)
    {
        myRepo = repo;
    }

    [HttpDelete("Old")]
    [Authorize(Policy = "Delete", AuthenticationSchemes = "Token")]
    public async Task DeleteOld()
    {
        await myRepo.DeleteOld();
    }
}
