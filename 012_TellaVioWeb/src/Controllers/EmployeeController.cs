/*
 * Wraps the generic employee routes so that writes also reach the data cache. Single inserts and
 * updates push the employee into IDataCache after the database call, and bulk deletes evict each
 * id. EmployeeController also adds a lookup by email.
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
/// Employees (002 EmployeeClient); a change reaches the cached badge lookups of the tag workers.
/// </summary>
[Route("api/[controller]")]
public class EmployeeController : BaseController<Employee>
{
    IEmployeeRepository myRepo;
    private readonly IDataCache dataCache;

    public EmployeeController(IEmployeeRepository repo, IDataCache dataCache) : base(repo)
    {
        myRepo = repo;
        this.dataCache = dataCache;
    }

    public override async Task<long> Insert([FromBody] Employee t, [FromQuery] string madeBy)
    {
        // The database write runs first, so if it throws, the cache is left untouched.
        var id = await base.Insert(t, madeBy);
        // The cache receives the request body object as sent, not a copy reread from the database.
        await dataCache.UpdateEmployee(t);
        return id;
    }

    public override async Task Update([FromBody] Employee t, [FromQuery] string madeBy)
    {
        await base.Update(t, madeBy);
        await dataCache.UpdateEmployee(t);
    }

    [HttpGet("Email")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<Employee> GetByEmail([FromQuery] string email)
    {
        return await myRepo.GetByEmail(this.GetCompanyID().Value, email);
    }
}

[Route("api/[controller]")]
public class EmployeesController : BasesController<Employee>
{
    private readonly IDataCache dataCache;

    public EmployeesController(IEmployeeRepository repo, IDataCache dataCache) : base(repo)
    {
        this.dataCache = dataCache;
    }

    public override async Task Delete([FromQuery] long[] ids, [FromQuery] string madeBy)
    {
        await base.Delete(ids, madeBy);
        // Evictions run one at a time in the order of ids, and only after the bulk delete has
        // returned; an empty ids array evicts nothing.
        foreach (var id in ids)
        {
            await dataCache.DeleteEmployee(id);
        }
    }
}
