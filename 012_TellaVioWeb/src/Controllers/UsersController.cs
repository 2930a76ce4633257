using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs.Extensions;
using TellaVio.Web.Libs.Filters;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace TellaVio.Web.Controllers;

/// <summary>The user list (002 UserClient.GetAll, ServicesName "Users").</summary>
[Route("api/[controller]")]
[ServiceFilter(typeof(ApiExceptionFilter))]
public class UsersController : Controller
{
    ISysuserRepository myRepo;

    public UsersController(ISysuserRepository repo)
    {
        myRepo = repo;
    }

    [HttpGet]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<List<Sysuser>> GetAll([FromQuery] string search, [FromQuery] string orderColumn, [FromQuery] string orderDirection)
    {
        var users = await myRepo.GetAll(this.GetCompanyID(), search, orderColumn, orderDirection);
        users.ForEach(u => u.Password = null); // callers pick users; none reads a password
        return users;
    }
}
