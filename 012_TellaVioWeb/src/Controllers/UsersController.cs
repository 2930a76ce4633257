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

/// <summary>
/// One user of the caller's company (002 UserClient, ServiceName "User"): RADS signs in through
/// Validate and Card. An unknown user or a wrong password answers with no user (204).
/// </summary>
[Route("api/[controller]")]
[ServiceFilter(typeof(ApiExceptionFilter))]
public class UserController : Controller
{
    ISysuserRepository myRepo;

    public UserController(ISysuserRepository repo)
    {
        myRepo = repo;
    }

    [HttpPost("Validate")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<Sysuser> ValidateUsernamePassword([FromBody] Sysuser login)
    {
        var user = await myRepo.ValidateUsernamePassword(login.Username, login.Password);
        var companyId = this.GetCompanyID();
        return companyId == null || user?.CompanyID == companyId ? WithoutSecrets(user) : null;
    }

    [HttpGet("Card/{cardId}")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<Sysuser> GetByCardId(string cardId)
    {
        return WithoutSecrets(await myRepo.GetByCardId(this.GetCompanyID(), cardId));
    }

    [HttpGet("RfidTag/{rfidTag}")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<Sysuser> GetByRfidTag(string rfidTag)
    {
        return WithoutSecrets(await myRepo.GetByRfidTag(this.GetCompanyID(), rfidTag));
    }

    [HttpGet("Email")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<Sysuser> GetByEmail([FromQuery] string email)
    {
        return WithoutSecrets(await myRepo.GetByEmail(this.GetCompanyID(), email));
    }

    [HttpGet("Username")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<Sysuser> GetByUsername([FromQuery] string username)
    {
        return WithoutSecrets(await myRepo.GetByUsername(this.GetCompanyID(), username));
    }

    /// <summary>Whether the name is taken in any company: usernames sign in without a company.</summary>
    [HttpGet("Exists")]
    [Authorize(AuthenticationSchemes = "Token")]
    public async Task<bool> UsernameExists([FromQuery] string username)
    {
        return await myRepo.IsHuman(username);
    }

    private static Sysuser WithoutSecrets(Sysuser user)
    {
        if (user != null)
        {
            user.Password = null; // no caller reads a stored password or a mailed sign-in code
            user.VerificationCode = null;
        }
        return user;
    }
}
