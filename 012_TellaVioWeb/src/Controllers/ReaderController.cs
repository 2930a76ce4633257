/*
 * Manages readers and gateways and keeps the data cache's reader copies in step with the database.
 * Insert adds the stored reader to the cache. Update removes the cached copy, writes, then re-adds
 * the reloaded reader. Delete removes the copy after the database delete. Reader services also
 * report connection state and disconnections here; a disconnection runs the reader's alerting
 * action through AlertingActionHandler. Uploaded tag reads are filtered by Accepted before they
 * enter the cache. ReadersController and GatewaysController add lists by service name and of
 * gateways.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Entities.Libs;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs.Caching;
using TellaVio.Web.Libs.Extensions;
using TellaVio.Web.Libs.Filters;
using TellaVio.Web.Libs.Workers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace TellaVio.Web.Controllers;

/// <summary>
/// Readers and gateways (002 ReaderClient, ServiceName "Reader"). Tag reads a reader service
/// uploads go to the same cache queues the MQTT intake feeds, so the tag workers process them.
/// </summary>
[Route("api/[controller]")]
public class ReaderController : BaseController<Reader>
{
    IReaderRepository myRepo;
    private readonly IDataCache dataCache;
    private readonly AlertingActionHandler alertingActionHandler;

    public ReaderController(IReaderRepository repo, IDataCache dataCache, AlertingActionHandler alertingActionHandler) : base(repo)
    {
        myRepo = repo;
        this.dataCache = dataCache;
        this.alertingActionHandler = alertingActionHandler;
    }

    public override async Task<long> Insert([FromBody] Reader t, [FromQuery] string madeBy)
    {
        var id = await base.Insert(t, madeBy);
        // The reader is reloaded through this controller's Get, so the cache receives it as stored
        // rather than as the posted body.
        await dataCache.AddReader(await Get(id));
        return id;
    }

    public override async Task Update([FromBody] Reader t, [FromQuery] string madeBy)
    {
        // The old copy is dropped before the write and the reloaded one added after, so if
        // base.Update throws, the reader stays out of the cache. t.ID must be set, or .Value
        // throws.
        await dataCache.DeleteReader(t.ID.Value);
        await base.Update(t, madeBy);
        await dataCache.AddReader(await Get(t.ID.Value));
    }

    public override async Task Delete(long id, [FromQuery] string madeBy)
    {
        // The cache is cleared only after the database delete returns; if that delete throws, the
        // cached reader stays.
        await base.Delete(id, madeBy);
        await dataCache.DeleteReader(id);
    }

    [HttpGet("PhysicalId")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<Reader> GetByPhysicalID([FromQuery] string physicalId)
    {
        return await myRepo.GetByPhysicalID(this.GetCompanyID().Value, physicalId);
    }

    [HttpPut("ConnectionStatus")]
    [Authorize(Policy = "Edit", AuthenticationSchemes = "Token")]
    public async Task<bool> UpdateConnectionStatus([FromQuery] long readerId, [FromQuery] bool up, [FromQuery] string serviceName)
    {
        // The repository's number becomes true only when it is above zero: 1 gives true and 0
        // gives false.
        return await myRepo.UpdateConnectionStatus(readerId, up, serviceName) > 0;
    }

    /// <summary>
    /// A reader service lost its reader: the reader's "disconnected" alerting action, if it has one, runs.
    /// </summary>
    [HttpPut("Disconnected")]
    [Authorize(Policy = "Edit", AuthenticationSchemes = "Token")]
    public async Task ReaderDisconnected([FromQuery] long readerId)
    {
        // The reader and its action are read from the cache, not from the repository, so a reader
        // missing from the cache runs nothing. No company id is checked on this path.
        var reader = await dataCache.GetReader(readerId);
        if (reader?.ReaderDisconnectedAlertingActionID != null)
        {
            var alertingAction = await dataCache.GetAlertingAction(reader.ReaderDisconnectedAlertingActionID.Value);
            if (alertingAction != null)
            {
                // This runs only when the reader carries an action id and the cache holds that
                // action; otherwise the call ends without output.
                await alertingActionHandler.RunAlertingAction(alertingAction, null, reader, EventType.ReaderDisconnection);
            }
        }
    }

    [HttpPut("TagObservations")]
    [Authorize(Policy = "Edit", AuthenticationSchemes = "Token")]
    public async Task AddTagObservations([FromBody] TagObservation[] tagObservations)
    {
        // Single reads and batch reads share the Accepted filter and differ only in the cache
        // method they are added through.
        foreach (var tagObservation in await Accepted(tagObservations))
        {
            await dataCache.AddTagObservation(tagObservation);
        }
    }

    [HttpPut("BatchTagObservations")]
    [Authorize(Policy = "Edit", AuthenticationSchemes = "Token")]
    public async Task AddBatchTagObservations([FromBody] TagObservation[] tagObservations)
    {
        foreach (var tagObservation in await Accepted(tagObservations))
        {
            // This uses the same filter as AddTagObservations; only the target,
            // AddBatchTagObservation, differs.
            await dataCache.AddBatchTagObservation(tagObservation);
        }
    }

    /// <summary>
    /// The reads with a tag id that is not blacklisted, each in the caller's company (as the MQTT
    /// intake puts each read in its reader's company).
    /// </summary>
    private async Task<List<TagObservation>> Accepted(TagObservation[] tagObservations)
    {
        var companyId = this.GetCompanyID();
        var result = new List<TagObservation>();
        // A null body is treated as empty, so the call adds nothing instead of throwing.
        foreach (var tagObservation in tagObservations ?? new TagObservation[0])
        {
            // The read is changed in place, and the caller's company wins over the read's own
            // CompanyID. For example, caller 5 with read 9 gives 5, while a caller with no company
            // and read 9 keeps 9.
            tagObservation.CompanyID = companyId ?? tagObservation.CompanyID;
            // Reads with a blank tag id, or still without a company after the step above, are
            // dropped before the blacklist lookup, since that lookup needs both. Blacklisted tags
            // are dropped as well.
            if (!string.IsNullOrWhiteSpace(tagObservation.TagID) && tagObservation.CompanyID.HasValue
                && !await dataCache.TagBlacklisted(tagObservation.TagID, tagObservation.CompanyID.Value))
            {
                result.Add(tagObservation);
            }
        }
        return result;
    }
}

[Route("api/[controller]")]
public class ReadersController : BasesController<Reader>
{
    IReaderRepository myRepo;

    public ReadersController(IReaderRepository repo) : base(repo)
    {
        myRepo = repo;
    }

    [HttpGet("Service")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<List<Reader>> GetAllByService([FromQuery] string serviceName)
    {
        // A company id is required; .Value throws when the caller has none.
        return await myRepo.GetAllByService(this.GetCompanyID().Value, serviceName);
    }
}

/// <summary>The gateway readers (002 ReaderClient.GetGateways).</summary>
[Route("api/[controller]")]
[ServiceFilter(typeof(ApiExceptionFilter))]
public class GatewaysController : Controller
{
    IReaderRepository myRepo;

    public GatewaysController(IReaderRepository repo)
    {
        myRepo = repo;
    }

    [HttpGet]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<List<Reader>> GetGateways()
    {
        // Unlike the service list above, this passes the possibly null company id straight on.
        return await myRepo.GetGateways(this.GetCompanyID());
    }
}
