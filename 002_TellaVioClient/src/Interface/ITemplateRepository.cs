using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Entities.Libs;

namespace TellaVio.Client.Interface
{
    /// <summary>
    /// Print templates (TemplateClient).
    /// </summary>
    public interface ITemplateRepository : IRepository<Template>
    {
    }
}
