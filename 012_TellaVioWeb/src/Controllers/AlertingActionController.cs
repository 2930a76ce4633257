/*
 * Keeps IDataCache in step with alerting-action writes: after each base insert or update the
 * entity is written to the cache, and after each single or bulk delete its ID is removed from the
 * cache.
 */
using TellaVio.Entities;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs.Caching;
using TellaVio.Web.Libs.Filters;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace TellaVio.Web.Controllers;

[Route("api/[controller]")]

public class AlertingActionController : BaseController<AlertingAction>
{
    IAlertingActionRepository myRepo;
    private readonly IDataCache dataCache;

    public AlertingActionController(IAlertingActionRepository repo, IDataCache dataCache) : base(repo)
    {
        myRepo = repo;
        this.dataCache = dataCache;
    }

    /// <summary>
    /// The new ID from the base insert is set on the entity before caching, so the cache entry
    /// matches the stored row.
    /// </summary>
    public override async Task<long> Insert([FromBody] AlertingAction t, [FromQuery] string madeBy)
    {
        var id = await base.Insert(t, madeBy);
        t.ID = id;
        await dataCache.AddAlertingAction(t);
        return id;
    }

    /// <summary>
    /// An update reuses AddAlertingAction, so the cached copy is replaced with the updated entity
    /// once the repository update has finished.
    /// </summary>
    public override async Task Update([FromBody] AlertingAction t, [FromQuery] string madeBy)
    {
        await base.Update(t, madeBy);
        await dataCache.AddAlertingAction(t);
    }

    /// <summary>
    /// The repository delete runs before the cache removal.
    /// </summary>
    public override async Task Delete(long id, [FromQuery] string madeBy)
    {
        await base.Delete(id, madeBy);
        await dataCache.DeleteAlertingAction(id);
    }
}

[Route("api/[controller]")]
public class AlertingActionsController : BasesController<AlertingAction>
{
    IAlertingActionRepository myRepo;
    private readonly IDataCache dataCache;

    public AlertingActionsController(IAlertingActionRepository repo, IDataCache dataCache) : base(repo)
    {
        myRepo = repo;
        this.dataCache = dataCache;
    }
    /// <summary>
    /// Each ID is removed from the cache after the bulk repository delete. An empty array changes
    /// nothing in the cache.
    /// </summary>
    public override async Task Delete([FromQuery] long[] ids, [FromQuery] string madeBy)
    {
        await base.Delete(ids, madeBy);
        foreach (var id in ids)
        {
            await dataCache.DeleteAlertingAction(id);
        }
    }
}
