/*
 * Repository for alerting-action rows. It relies on the shared generic repository for all data
 * access and only supplies table metadata. It also stamps the caller's name into LastModifiedBy
 * before each insert and update.
 */
using System;
using TellaVio.Entities;
using Dapper;
using System.Data.Common;
using System.Threading.Tasks;
using TellaVio.Entities.Exceptions;
using TellaVio.Repository.Interfaces;
using TellaVio.Entities.Libs;
using Microsoft.Extensions.Logging;
using TellaVio.Repository.Libs.Extensions;

namespace TellaVio.Repository
{
    public class AlertingActionRepository : RepositoryBase<AlertingAction>, IAlertingActionRepository
    {
        public AlertingActionRepository(DbOptions dbOptions, ISqlFormatter sqlFormatter, ILogger<AlertingActionRepository> logger) : base(dbOptions, sqlFormatter, logger)
        {
        }

        public override string[] SearchColumns => new string[] { "name" };

        public override string TableName => "alertingaction";

        public override string DefaultOrderColumn => "name";

        public override string DefaultOrderDirection => "desc";

        /// <summary>
        /// Column names handed to the base class, covering the action's flags, plugin and email
        /// settings, and the two gpo outputs with their state and seconds.
        /// </summary>
        public override string[] Columns => new[] { "name", "adminpopupalert", "checkin", "checkout", "logalarm", "onlyifcheckedin", "autoack", "pluginactions", "changelocation", "smtpemail", "gpo1", "gpo1state", "gpo1seconds", "gpo2", "gpo2state", "gpo2seconds", "lastmodifiedby",  "companyid" };

        public override async Task<long> Insert(long companyId, AlertingAction t, string madeBy)
        {
            // The modifier name is written onto the entity before it is passed to the base insert.
            t.LastModifiedBy = madeBy;
            return await base.Insert(companyId, t, madeBy);
        }

        public override async Task Update(long? companyId, AlertingAction t, string madeBy)
        {
            t.LastModifiedBy = madeBy;
            // The base update runs after LastModifiedBy has been set from madeBy.
            await base.Update(companyId, t, madeBy);
        }
    }
}
