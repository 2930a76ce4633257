/*
 * Serves antenna endpoints: a plain single-entity controller, plus a bulk controller that lists,
 * replaces and deletes a reader's antennas. Reader-level writes reset that reader's antenna cache
 * entry.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs.Caching;
using TellaVio.Web.Libs.Extensions;
using TellaVio.Web.Libs.Filters;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace TellaVio.Web.Controllers;

/// <summary>A reader's antennas (002 AntennaClient, ServiceName "Antenna").</summary>
[Route("api/[controller]")]
public class AntennaController : BaseController<Antenna>
{
    /// <summary>
    /// Adds nothing beyond BaseController's generic endpoints.
    /// </summary>
    public AntennaController(IAntennaRepository repo) : base(repo)
    {
    }
}

[Route("api/[controller]")]
public class AntennasController : BasesController<Antenna>
{
    IAntennaRepository myRepo;
    private readonly IDataCache dataCache;

    public AntennasController(IAntennaRepository repo, IDataCache dataCache) : base(repo)
    {
        myRepo = repo;
        this.dataCache = dataCache;
    }

    /// <summary>
    /// Returns the repository's antennas for readerId.
    /// </summary>
    [HttpGet("Reader/{readerId}")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<List<Antenna>> GetByReader(long readerId)
    {
        var companyId = this.GetCompanyID();
        var result = await myRepo.GetByReader(readerId);
        return result;
    }

    /// <summary>
    /// Replaces a reader's antennas: all existing ones for readerId are deleted, then the posted
    /// array goes through the base bulk insert. The order matters, because inserting first would
    /// leave the new rows to be deleted too.
    /// </summary>
    [HttpPost("Reader/{readerId}")]
    [Authorize(Policy = "Add", AuthenticationSchemes = "Token")]
    public async Task<bool> InsertReaderAntennas([FromRoute] long readerId, [FromBody] Antenna[] entities)
    {
        var companyId = this.GetCompanyID();
        await myRepo.DeleteByReader(readerId);
        var result = await base.Insert(entities);
        dataCache.ResetAntennas(readerId);
        return result;
    }

    /// <summary>
    /// Removes the reader's antennas from the repository, then resets that reader in the cache.
    /// </summary>
    [HttpDelete("Reader/{readerId}")]
    [Authorize(Policy = "Delete", AuthenticationSchemes = "Token")]
    public async Task DeleteByReader(long readerId)
    {
        await myRepo.DeleteByReader(readerId);
        dataCache.ResetAntennas(readerId);
    }
}
