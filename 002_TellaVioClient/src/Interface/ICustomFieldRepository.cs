/*
 * A standalone contract, not IRepository: custom fields are read all at once and updated as a
 * whole list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Entities.Libs;

namespace TellaVio.Client.Interface
{
    /// <summary>
    /// Custom field definitions (CustomFieldClient).
    /// </summary>
    public interface ICustomFieldRepository
    {
        Task<List<CustomField>> GetAll();
        Task Update(List<CustomField> pojos);
    }
}
