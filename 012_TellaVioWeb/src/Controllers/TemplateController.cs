/*
 * Exposes Template entities under api/Template and api/Templates by handing the template
 * repository to the generic BaseController and BasesController bases.
 */
using TellaVio.Entities;
using TellaVio.Repository.Interfaces;
using Microsoft.AspNetCore.Mvc;

namespace TellaVio.Web.Controllers;

/// <summary>Label templates (002 TemplateClient, ServiceName "Template").</summary>
[Route("api/[controller]")]
public class TemplateController : BaseController<Template>
{
    public TemplateController(ITemplateRepository repo) : base(repo)
    {
    }
}

[Route("api/[controller]")]
public class TemplatesController : BasesController<Template>
{
    public TemplatesController(ITemplateRepository repo) : base(repo)
    {
    }
}
