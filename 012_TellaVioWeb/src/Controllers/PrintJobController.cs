using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs.Extensions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace TellaVio.Web.Controllers;

/// <summary>Label print jobs (002 PrintJobClient, ServiceName "PrintJob").</summary>
[Route("api/[controller]")]
public class PrintJobController : BaseController<PrintJob>
{
    public PrintJobController(IPrintJobRepository repo) : base(repo)
    {
    }
}

[Route("api/[controller]")]
public class PrintJobsController : BasesController<PrintJob>
{
    IPrintJobRepository myRepo;

    public PrintJobsController(IPrintJobRepository repo) : base(repo)
    {
        myRepo = repo;
    }

    /// <summary>
    /// The open jobs above lastId that the named service may print: of the caller's company, or,
    /// for a caller without a company, those set for that service in any company.
    /// </summary>
    [HttpGet("New")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<List<PrintJob>> GetNew([FromQuery] string amsName, [FromQuery] long lastId)
    {
        var companyId = this.GetCompanyID();
        return companyId.HasValue ? await myRepo.GetNew(companyId.Value, amsName, lastId) : await myRepo.GetNew(amsName, lastId);
    }
}
