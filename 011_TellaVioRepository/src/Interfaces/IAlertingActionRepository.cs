using TellaVio.Entities;
using TellaVio.Entities.Libs;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;

namespace TellaVio.Repository.Interfaces
{
    /// <summary>
    /// The calls of AlertingActionRepository, declared from its public methods.
    /// </summary>
    public interface IAlertingActionRepository : IRepository<AlertingAction>
    {
    }
}
