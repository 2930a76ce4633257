/*
 * Adds to the shared Antenna record calls a delete and a list query, both keyed by a reader's long
 * ID.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Entities.Libs;

namespace TellaVio.Client.Interface
{
    /// <summary>
    /// Reader antennas (AntennaClient).
    /// </summary>
    public interface IAntennaRepository : IRepository<Antenna>
    {
        Task DeleteByReader(long readerId);
        Task<List<Antenna>> GetByReader(long readerId);
    }
}
