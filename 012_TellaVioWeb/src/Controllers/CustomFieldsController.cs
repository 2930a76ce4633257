/*
 * Returns the whole custom field list at GET api/CustomFields. It has no base class and passes no
 * company, so the repository's parameterless GetAll alone determines which rows come back.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs.Filters;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace TellaVio.Web.Controllers;

/// <summary>The custom field list as one whole (002 CustomFieldClient, "CustomFields").</summary>
[Route("api/[controller]")]
[ServiceFilter(typeof(ApiExceptionFilter))]
public class CustomFieldsController : Controller
{
    ICustomFieldRepository myRepo;

    public CustomFieldsController(ICustomFieldRepository repo)
    {
        myRepo = repo;
    }

    [HttpGet]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<List<CustomField>> GetAll()
    {
        return await myRepo.GetAll();
    }
}
