using TellaVio.Entities;
using TellaVio.Entities.Libs;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;

namespace TellaVio.Repository.Interfaces
{
    /// <summary>
    /// The calls of AlarmAckRepository, declared from its public methods.
    /// </summary>
    public interface IAlarmAckRepository : IRepository<AlarmAck>
    {
        Task<long> Insert(string eventType, string thresholdType, string tagId, long companyId);
    }
}
