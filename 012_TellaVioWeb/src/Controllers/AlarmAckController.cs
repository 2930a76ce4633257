/*
 * Adds cache upkeep to the generic alarm-ack endpoints: after the base controllers write to the
 * repository, single inserts add the new ack to IDataCache, and single and bulk deletes remove it
 * from the cache.
 */
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs.Caching;
using TellaVio.Web.Libs.Extensions;
using TellaVio.Web.Libs.Filters;
using Microsoft.AspNetCore.Mvc;

namespace TellaVio.Web.Controllers;

[Route("api/[controller]")]
public class AlarmAckController : BaseController<AlarmAck>
{
    IAlarmAckRepository myRepo;
    private readonly IDataCache dataCache;

    public AlarmAckController(IAlarmAckRepository repo, IDataCache dataCache) : base(repo)
    {
        myRepo = repo;
        this.dataCache = dataCache;
    }

    /// <summary>
    /// The base insert returns the new ID, which is copied onto the entity before caching, so the
    /// cached ack carries its database ID.
    /// </summary>
    public override async Task<long> Insert([FromBody] AlarmAck t, [FromQuery] string madeBy)
    {
        var id = await base.Insert(t, madeBy);
        t.ID = id;
        await dataCache.AddAlarmAck(t);
        return id;
    }

    /// <summary>
    /// The cache entry is removed before the repository delete.
    /// </summary>
    public override async Task Delete(long id, [FromQuery] string madeBy)
    {
        await dataCache.DeleteAlarmAck(id);
        await base.Delete(id, madeBy);
    }
}

[Route("api/[controller]")]
public class AlarmAcksController : BasesController<AlarmAck>
{
    IAlarmAckRepository myRepo;
    private readonly IDataCache dataCache;

    public AlarmAcksController(IAlarmAckRepository repo, IDataCache dataCache) : base(repo)
    {
        myRepo = repo;
        this.dataCache = dataCache;
    }

    /// <summary>
    /// The repository delete runs first, then each ID is removed from the cache one at a time. An
    /// empty array leaves the cache untouched.
    /// </summary>
    public override async Task Delete([FromQuery] long[] ids, [FromQuery] string madeBy)
    {
        await base.Delete(ids, madeBy);
        foreach (var id in ids)
        {
            await dataCache.DeleteAlarmAck(id);
        }
    }

}
