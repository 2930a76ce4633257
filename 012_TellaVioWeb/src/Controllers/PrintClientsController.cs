/*
 * Serves print clients through one controller derived straight from Controller rather than from
 * the generic bases. Its list, insert, update and delete actions each make one repository call.
 * Reads and inserts are scoped by the caller's company id, while update and delete pass only the
 * body or the id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs.Extensions;
using TellaVio.Web.Libs.Filters;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace TellaVio.Web.Controllers;

/// <summary>
/// The print servers' sign-ins and the companies they print for (002 PrintClientClient, which
/// calls only the plural "PrintClients").
/// </summary>
[Route("api/[controller]")]
[ServiceFilter(typeof(ApiExceptionFilter))]
public class PrintClientsController : Controller
{
    private readonly IPrintClientRepository repository;

    public PrintClientsController(IPrintClientRepository repository)
    {
        this.repository = repository;
    }

    [HttpGet]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<List<PrintClient>> GetAll()
    {
        return await repository.GetAll(this.GetCompanyID());
    }

    [HttpPost]
    [Authorize(Policy = "Add", AuthenticationSchemes = "Token")]
    public async Task<long> Insert([FromBody] PrintClient printClient)
    {
        // The company comes from the caller's token and overwrites whatever CompanyID the body
        // held, so a new client is filed under the caller's company.
        printClient.CompanyID = this.GetCompanyID();
        return await repository.Insert(printClient);
    }

    [HttpPut]
    [Authorize(Policy = "Edit", AuthenticationSchemes = "Token")]
    public async Task Update([FromBody] PrintClient printClient)
    {
        // The body goes to the repository as sent, with no company id taken from the caller.
        await repository.Update(printClient);
    }

    [HttpDelete]
    [Authorize(Policy = "Delete", AuthenticationSchemes = "Token")]
    public async Task Delete([FromQuery] long id)
    {
        await repository.Delete(id);
    }
}
