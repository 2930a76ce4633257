using TellaVio.Entities;
using TellaVio.Entities.Libs;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;

namespace TellaVio.Repository.Interfaces
{
    /// <summary>
    /// The calls of CompanyRepository, declared from its public methods.
    /// </summary>
    public interface ICompanyRepository
    {
        Task<List<Company>> GetAll();
        Task<Company> Get(long id);
        Task<int> GetCount();
        Task<long> Insert(Company company);
        Task Update(Company company);
        Task Delete(long id);
    }
}
