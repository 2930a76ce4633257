using TellaVio.Entities;
using TellaVio.Entities.Libs;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;

namespace TellaVio.Repository.Interfaces
{
    /// <summary>
    /// The calls of MqttClientRepository, declared from its public methods.
    /// </summary>
    public interface IMqttClientRepository : IRepository<MqttClient>
    {
        Task<MqttClient> GetByUsername(string username);
        Task<MqttClient> GetByUsernamePassword(string username, string password);
    }
}
