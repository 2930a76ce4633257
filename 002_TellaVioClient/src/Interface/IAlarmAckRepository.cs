using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Entities.Libs;

namespace TellaVio.Client.Interface
{
    /// <summary>
    /// Alarm acknowledgements (AlarmAckClient).
    /// </summary>
    public interface IAlarmAckRepository : IRepository<AlarmAck>
    {
    }
}
