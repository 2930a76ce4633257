/*
 * Gives entity controllers their standard routes by delegating each action to one IRepository<T>:
 * BaseController<T> handles single records and BasesController<T> handles arrays and list queries.
 * Every action scopes its repository call to the caller's company from GetCompanyID, and deletes
 * and single writes record the signed-in user name, falling back to the madeBy query value.
 * Neither class has a route attribute, so each subclass supplies api/[controller]. Actions are
 * virtual, so a subclass can await the base call and then refresh or evict cached copies.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs.Extensions;
using TellaVio.Web.Libs.Filters;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace TellaVio.Web.Controllers;

/// <summary>
/// Single-record CRUD of one table for the signed-in company (api/{Name}): the routes the 002
/// BaseClient calls under its ServiceName. Subclasses override an action to add side effects.
/// </summary>
[ServiceFilter(typeof(ApiExceptionFilter))]
public abstract class BaseController<T> : Controller
{
    private readonly IRepository<T> repository;

    protected BaseController(IRepository<T> repository)
    {
        this.repository = repository;
    }

    [HttpPost]
    [Authorize(Policy = "Add", AuthenticationSchemes = "Token")]
    public virtual async Task<long> Insert([FromBody] T t, [FromQuery] string madeBy)
    {
        // Insert needs a company, so .Value throws InvalidOperationException when GetCompanyID has
        // none. GetUserName takes precedence over madeBy, which is used only when GetUserName
        // returns null.
        return await repository.Insert(this.GetCompanyID().Value, t, this.GetUserName() ?? madeBy);
    }

    [HttpPut]
    [Authorize(Policy = "Edit", AuthenticationSchemes = "Token")]
    public virtual async Task Update([FromBody] T t, [FromQuery] string madeBy)
    {
        // Update passes the nullable company on unchanged, as Get does, and leaves it to the
        // repository to handle a null company, whereas Insert and Delete require one.
        await repository.Update(this.GetCompanyID(), t, this.GetUserName() ?? madeBy);
    }

    [HttpDelete("{id:long}")]
    [Authorize(Policy = "Delete", AuthenticationSchemes = "Token")]
    public virtual async Task Delete(long id, [FromQuery] string madeBy)
    {
        // The single id is wrapped in a one-element array, so single and bulk deletes use the same
        // repository method.
        await repository.Delete(this.GetCompanyID().Value, new[] { id }, this.GetUserName() ?? madeBy);
    }

    [HttpGet("{id:long}")]
    [Authorize(AuthenticationSchemes = "Token")]
    public virtual async Task<T> Get(long id)
    {
        return await repository.Get(this.GetCompanyID(), id);
    }

    /// <summary>
    /// The row with the highest id of the caller's company; only a caller without a company (a
    /// super admin) may name another company.
    /// </summary>
    [HttpGet("MostRecent")]
    [Authorize(AuthenticationSchemes = "Token")]
    public virtual async Task<T> GetMostRecent([FromQuery] long? companyId)
    {
        return await repository.GetMostRecent(this.GetCompanyID() ?? companyId);
    }
}

/// <summary>
/// Many-record calls of one table for the signed-in company (api/{Name}s): the routes the 002
/// BaseClient calls under its ServicesName.
/// </summary>
[ServiceFilter(typeof(ApiExceptionFilter))]
public abstract class BasesController<T> : Controller
{
    private readonly IRepository<T> repository;

    protected BasesController(IRepository<T> repository)
    {
        this.repository = repository;
    }

    [HttpPost]
    [Authorize(Policy = "Add", AuthenticationSchemes = "Token")]
    public virtual async Task<bool> Insert([FromBody] T[] entities)
    {
        // Returns the repository's own bool; this bulk insert passes no user name, unlike the
        // single-record Insert.
        return await repository.Insert(this.GetCompanyID().Value, entities);
    }

    [HttpPut]
    [Authorize(Policy = "Edit", AuthenticationSchemes = "Token")]
    public virtual async Task<bool> Update([FromBody] T[] entities)
    {
        await repository.Update(this.GetCompanyID().Value, entities);
        // Nothing from the repository's Update is used here; reaching this line only means no
        // exception was thrown, so the response is always true.
        return true;
    }

    [HttpDelete]
    [Authorize(Policy = "Delete", AuthenticationSchemes = "Token")]
    public virtual async Task Delete([FromQuery] long[] ids, [FromQuery] string madeBy)
    {
        // The ids bind from repeated query values; for example ?ids=3&ids=7 becomes [3, 7].
        await repository.Delete(this.GetCompanyID().Value, ids, this.GetUserName() ?? madeBy);
    }

    [HttpGet]
    [Authorize(AuthenticationSchemes = "Token")]
    public virtual async Task<List<T>> GetAll([FromQuery] string search, [FromQuery] string orderColumn, [FromQuery] string orderDirection)
    {
        // search, orderColumn and orderDirection reach the repository exactly as sent; any that
        // are missing from the query bind as null.
        return await repository.GetAll(this.GetCompanyID(), search, orderColumn, orderDirection);
    }

    [HttpGet("Paged")]
    [Authorize(AuthenticationSchemes = "Token")]
    public virtual async Task<List<T>> GetPaged([FromQuery] string search, [FromQuery] int page, [FromQuery] int pageSize, [FromQuery] string orderColumn, [FromQuery] string orderDirection)
    {
        // page and pageSize are plain ints, so a request that omits them binds 0 for each.
        return await repository.GetPaged(this.GetCompanyID(), search, page, pageSize, orderColumn, orderDirection);
    }

    [HttpGet("Count")]
    [Authorize(AuthenticationSchemes = "Token")]
    public virtual async Task<int> GetCount([FromQuery] string search)
    {
        return await repository.GetCount(this.GetCompanyID(), search);
    }

    [HttpGet("After/{id:long}")]
    [Authorize(AuthenticationSchemes = "Token")]
    public virtual async Task<List<T>> GetAfter(long id)
    {
        return await repository.GetAfter(this.GetCompanyID(), id);
    }

    [HttpGet("In")]
    [Authorize(AuthenticationSchemes = "Token")]
    public virtual async Task<List<T>> GetIn([FromQuery] long[] ids)
    {
        // The ids bind from repeated query values, in the same way as Delete.
        return await repository.GetIn(this.GetCompanyID(), ids);
    }
}
