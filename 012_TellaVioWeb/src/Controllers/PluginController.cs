/*
 * Exposes plugins through a singular and a plural controller that add no routes of their own; both
 * only pass the IPluginRepository to their generic base, BaseController or BasesController.
 */
using TellaVio.Repository.Interfaces;
using Microsoft.AspNetCore.Mvc;

namespace TellaVio.Web.Controllers;

/// <summary>Plugins (002 PluginClient).</summary>
[Route("api/[controller]")]
public class PluginController : BaseController<TellaVio.Entities.Plugin>
{
    public PluginController(IPluginRepository repo) : base(repo)
    {
    }
}

[Route("api/[controller]")]
public class PluginsController : BasesController<TellaVio.Entities.Plugin>
{
    public PluginsController(IPluginRepository repo) : base(repo)
    {
    }
}
