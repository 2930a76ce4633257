using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs;
using TellaVio.Web.Libs.Extensions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace TellaVio.Web.Controllers;

/// <summary>Label print jobs (002 PrintJobClient, ServiceName "PrintJob").</summary>
[Route("api/[controller]")]
public class PrintJobController : BaseController<PrintJob>
{
    IPrintJobRepository myRepo;
    PrintJobHelper printJobHelper;

    public PrintJobController(IPrintJobRepository repo, PrintJobHelper printJobHelper) : base(repo)
    {
        myRepo = repo;
        this.printJobHelper = printJobHelper;
    }

    /// <summary>
    /// Saves the job with its generated RFID, then hands it to its template's print client.
    /// </summary>
    [HttpPost("Print")]
    [Authorize(Policy = "Add", AuthenticationSchemes = "Token")]
    public async Task<long> Print([FromBody] PrintJob printJob)
    {
        printJob.CompanyID = this.GetCompanyID().Value;
        printJob.ID = await myRepo.Print(printJob.CompanyID.Value, printJob);
        await printJobHelper.ProcessPrintJob(printJob);
        return printJob.ID.Value;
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
