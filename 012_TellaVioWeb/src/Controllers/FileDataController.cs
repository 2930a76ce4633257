/*
 * Stores and serves files held as text through IFileDataRepository. The singular controller
 * handles one file per call, and FileDatasController offers a single cleanup route. Writes require
 * a company and take the raw string body, while Get and MostRecent pass the nullable company
 * through.
 */
using System.Threading.Tasks;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs.Extensions;
using TellaVio.Web.Libs.Filters;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace TellaVio.Web.Controllers;

/// <summary>
/// Stored files, base64 text, of the caller's company (002 FileDataClient, ServiceName "FileData").
/// </summary>
[Route("api/[controller]")]
[ServiceFilter(typeof(ApiExceptionFilter))]
public class FileDataController : Controller
{
    readonly IFileDataRepository myRepo;

    public FileDataController(IFileDataRepository repo)
    {
        myRepo = repo;
    }

    [HttpPost]
    [Authorize(Policy = "Add", AuthenticationSchemes = "Token")]
    public async Task<long> Insert([FromBody] string data)
    {
        // A [FromBody] string takes the whole request body, so a JSON body must be a quoted string
        // to bind.
        return await myRepo.Insert(this.GetCompanyID().Value, data);
    }

    [HttpPost("{id:long}")]
    [Authorize(Policy = "Edit", AuthenticationSchemes = "Token")]
    public async Task<long> Update(long id, [FromBody] string data)
    {
        await myRepo.Update(this.GetCompanyID().Value, id, data);
        // Update is a POST with the id in the route, and it returns the id it was given, since the
        // repository call returns nothing that is used.
        return id;
    }

    [HttpDelete("{id:long}")]
    [Authorize(Policy = "Delete", AuthenticationSchemes = "Token")]
    public async Task Delete(long id)
    {
        await myRepo.Delete(this.GetCompanyID().Value, id);
    }

    /// <summary>The stored text as it is (the client reads the body untyped).</summary>
    [HttpGet("{id:long}")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<string> Get(long id)
    {
        return await myRepo.Get(this.GetCompanyID(), id);
    }

    [HttpGet("ImageSize/{id:long}")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<string> GetImageSize(long id)
    {
        return await myRepo.GetImageSize(id);
    }

    [HttpGet("MostRecent")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<long?> GetMostRecent()
    {
        // Returns only a nullable id, not a record.
        return await myRepo.GetMostRecent(this.GetCompanyID());
    }
}

[Route("api/[controller]")]
[ServiceFilter(typeof(ApiExceptionFilter))]
public class FileDatasController : Controller
{
    readonly IFileDataRepository myRepo;

    public FileDatasController(IFileDataRepository repo)
    {
        myRepo = repo;
    }

    [HttpDelete("Unassociated")]
    [Authorize(Policy = "Delete", AuthenticationSchemes = "Token")]
    public async Task RemoveUnassociated()
    {
        // RemoveUnassociated receives no company and no ids, so the repository alone determines
        // which stored files count as unassociated.
        await myRepo.RemoveUnassociated();
    }
}
