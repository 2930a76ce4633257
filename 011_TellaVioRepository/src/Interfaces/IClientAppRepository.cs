using TellaVio.Entities;
using TellaVio.Entities.Libs;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;

namespace TellaVio.Repository.Interfaces
{
    /// <summary>
    /// The calls of ClientAppRepository, declared from its public methods.
    /// </summary>
    public interface IClientAppRepository : IRepository<ClientApp>
    {
        Task<ClientApp> GetByClientIDSecret(string clientID, string secret);
        Task<ClientApp> GetByClientID(string clientID);
    }
}
