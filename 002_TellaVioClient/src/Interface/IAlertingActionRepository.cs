using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Entities.Libs;

namespace TellaVio.Client.Interface
{
    /// <summary>
    /// Alerting actions (AlertingActionsClient).
    /// </summary>
    public interface IAlertingActionRepository : IRepository<AlertingAction>
    {
    }
}
