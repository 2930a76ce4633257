/*
 * Exposes single-alarm endpoints under api/Alarm with only the generic behaviour of
 * BaseController.
 */
using TellaVio.Entities;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs.Caching;
using Microsoft.AspNetCore.Mvc;

namespace TellaVio.Web.Controllers;

[Route("api/[controller]")]
public class AlarmController : BaseController<Alarm>
{
    IAlarmRepository myRepo;

    public AlarmController(IAlarmRepository repo) : base(repo)
    {
        myRepo = repo;
    }

}
