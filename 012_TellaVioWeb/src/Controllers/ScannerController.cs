/*
 * Registers, activates and deactivates handheld scanners by device id and looks them up, with the
 * plural controller listing scanners. Registration resolves the caller's company name through
 * ICompanyRepository. It turns a TellaVioLicenseException from the repository into a failed
 * ScannerRegisterResults instead of an error response.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Entities.Exceptions;
using TellaVio.Entities.Libs;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs.Extensions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace TellaVio.Web.Controllers;

/// <summary>Handheld scanners by device id; each active one takes a reader seat (002 ScannerClient).</summary>
[Route("api/[controller]")]
public class ScannerController : BaseController<Scanner>
{
    IScannerRepository myRepo;
    ICompanyRepository companyRepository;

    public ScannerController(IScannerRepository repo, ICompanyRepository companyRepository) : base(repo)
    {
        myRepo = repo;
        this.companyRepository = companyRepository;
    }

    /// <summary>A refused registration (no free seat, or a deactivated device) answers with its reason.</summary>
    [HttpPost("Register")]
    [Authorize(Policy = "Add", AuthenticationSchemes = "Token")]
    public async Task<ScannerRegisterResults> Register([FromQuery] string deviceId)
    {
        var companyId = this.GetCompanyID();
        // A caller without a company, or whose company is not found, registers with a null name.
        // The repository receives the company name, not the id.
        var companyName = companyId.HasValue ? (await companyRepository.Get(companyId.Value))?.Name : null;
        try
        {
            return new ScannerRegisterResults { Success = await myRepo.Register(companyName, deviceId) };
        }
        catch (TellaVioLicenseException e)
        {
            // Only license exceptions are caught; any other exception from Register propagates out
            // of the action.
            return new ScannerRegisterResults { Success = false, ErrorMessage = e.Message };
        }
    }

    [HttpPost("Activate")]
    [Authorize(Policy = "Edit", AuthenticationSchemes = "Token")]
    public async Task<bool> Activate([FromQuery] string deviceId)
    {
        await myRepo.Activate(deviceId);
        // The result is true once the repository call completes; a failure surfaces as an
        // exception rather than as false, and DeActivate below works the same way.
        return true;
    }

    [HttpPost("DeActivate")]
    [Authorize(Policy = "Edit", AuthenticationSchemes = "Token")]
    public async Task<bool> DeActivate([FromQuery] string deviceId)
    {
        await myRepo.DeActivate(deviceId);
        return true;
    }

    [HttpGet("DeviceID")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<Scanner> GetByDeviceID([FromQuery] string deviceId)
    {
        // The device id alone identifies the scanner; no company id is passed.
        return await myRepo.GetByDeviceID(deviceId);
    }
}

[Route("api/[controller]")]
public class ScannersController : BasesController<Scanner>
{
    IScannerRepository myRepo;

    public ScannersController(IScannerRepository repo) : base(repo)
    {
        myRepo = repo;
    }

    [HttpGet("GetAll")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<List<Scanner>> GetAllScanners()
    {
        // The repository's GetAll is called with no company id, unlike most lists in these
        // controllers.
        return await myRepo.GetAll();
    }
}
