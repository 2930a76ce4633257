/*
 * Keeps the cached fixed tags in step with writes made through the API: each action runs the
 * generic repository action first and then calls IDataCache. A single insert refreshes the cache
 * by the tag's ValleVikID, while updates and deletes, single or bulk, evict by record id.
 * FixedValleVikController also adds a lookup by ValleVikID.
 */
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs.Caching;
using TellaVio.Web.Libs.Extensions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace TellaVio.Web.Controllers;

/// <summary>
/// Fixed ValleVik tags (002 FixedValleVikClient); a change reaches the cached copy the tag workers
/// read positions from.
/// </summary>
[Route("api/[controller]")]
public class FixedValleVikController : BaseController<FixedValleVik>
{
    IFixedValleVikRepository myRepo;
    private readonly IDataCache dataCache;

    public FixedValleVikController(IFixedValleVikRepository repo, IDataCache dataCache) : base(repo)
    {
        myRepo = repo;
        this.dataCache = dataCache;
    }

    public override async Task<long> Insert([FromBody] FixedValleVik t, [FromQuery] string madeBy)
    {
        var id = await base.Insert(t, madeBy);
        // The cache is refreshed by company and ValleVikID, not by the record id that Insert
        // returned above, and .Value requires the caller to have a company.
        await dataCache.UpdateFixedValleVik(this.GetCompanyID().Value, t.ValleVikID);
        return id;
    }

    public override async Task Update([FromBody] FixedValleVik t, [FromQuery] string madeBy)
    {
        await base.Update(t, madeBy);
        // Update evicts the entry rather than refreshing it; t.ID.Value throws
        // InvalidOperationException if the body has no ID.
        await dataCache.DeleteFixedValleVik(t.ID.Value);
    }

    public override async Task Delete(long id, [FromQuery] string madeBy)
    {
        await base.Delete(id, madeBy);
        await dataCache.DeleteFixedValleVik(id);
    }

    [HttpGet("ValleVikID/{valleVikId}")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<FixedValleVik> GetByValleVikID(string valleVikId)
    {
        // valleVikId has no route constraint, so any path segment binds to it as a string.
        return await myRepo.GetByValleVikID(this.GetCompanyID().Value, valleVikId);
    }
}

[Route("api/[controller]")]
public class FixedVTagsController : BasesController<FixedValleVik>
{
    private readonly IDataCache dataCache;

    public FixedVTagsController(IFixedValleVikRepository repo, IDataCache dataCache) : base(repo)
    {
        this.dataCache = dataCache;
    }

    public override async Task Delete([FromQuery] long[] ids, [FromQuery] string madeBy)
    {
        await base.Delete(ids, madeBy);
        // Each deleted id is evicted in order, and only after the bulk delete has returned without
        // throwing.
        foreach (var id in ids)
        {
            await dataCache.DeleteFixedValleVik(id);
        }
    }
}
