using TellaVio.Entities;
using TellaVio.Repository.Interfaces;
using Microsoft.AspNetCore.Mvc;

namespace TellaVio.Web.Controllers;

/// <summary>The settings rows as a list (002 ApplicationSettingClient, ServicesName "ApplicationSettings").</summary>
[Route("api/[controller]")]
public class ApplicationSettingsController : BasesController<ApplicationSetting>
{
    public ApplicationSettingsController(IApplicationSettingRepository repo) : base(repo)
    {
    }
}
