/*
 * Manages a company's location records on top of RepositoryBase and writes an audit note through
 * IAuditRepository for each add, edit and delete. Name lookups lowercase both sides of the
 * comparison. The two import methods insert a batch of locations in one transaction and return one
 * message per input row, empty on success. They commit only when every row succeeds and the run is
 * not a test, and each location is audited after the commit. Import also rejects duplicate names
 * and tags, while ImportFast relies on the insert alone.
 */
namespace TellaVio.Repository;

using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Entities.Libs;
using TellaVio.Repository.Interfaces;
using TellaVio.Repository.Libs.Extensions;
using Dapper;
using Microsoft.Extensions.Logging;


public class LocationRepository : RepositoryBase<Location>, ILocationRepository
{
    /// <summary>
    /// Receives the Add, Edit and Delete notes from the overrides below and from both import
    /// methods.
    /// </summary>
    private readonly IAuditRepository auditRepository;

    public LocationRepository(DbOptions dbOptions
    , ISqlFormatter sqlFormatter
    , IAuditRepository auditRepository
    , ILogger<LocationRepository> logger
    ) : base(dbOptions, sqlFormatter, logger)
    {
        this.auditRepository = auditRepository;
    }

    public override string[] SearchColumns => new[] { "name", "site", "building", "floor", "room", "description", "rfidtag" };

    public override string TableName => "Location";

    public override string DefaultOrderColumn => "name";

    public override string DefaultOrderDirection => "asc";

    public override string[] Columns => new[] { "name", "site", "building", "floor", "room", "description", "rfidtag"
        ,"lastmodifiedby"
        , "lastinventoried"
	    // extra
        , "companyid"
	};

    /// <summary>
    /// Lists a company's locations through the base GetAllCustom search in the default order (name
    /// ascending), optionally limited to one site and to locations due for inventory; the WHERE
    /// fragment is empty when neither filter is given.
    /// </summary>
    public async Task<List<Location>> GetByInventory(long companyId, int? daysSinceInventory, string site, string search)
    {
        using (var conn = GetConnection())
        {
            var parameters = new DynamicParameters();

            StringBuilder where = new StringBuilder();

            if (!string.IsNullOrWhiteSpace(site))
            {
                where.Append(" site=@site ");
                parameters.Add("site", site);
            }

            if (daysSinceInventory.HasValue)
            {
                // For example, daysSinceInventory 30 sets the cutoff to thirty days before now;
                // locations that were never inventoried (null lastinventoried) always pass this
                // filter.
                var cutoff = DateTime.Now.AddDays(-1 * daysSinceInventory.Value);
                if (where.Length > 0)
                {
                    where.Append(" AND ");
                }
                where.Append(" (lastinventoried is null OR lastinventoried < @cutoff) ");
                parameters.Add("cutoff", cutoff);
            }

            var result = (await this.GetAllCustom(companyId, search, DefaultOrderColumn, DefaultOrderDirection, where.ToString(), parameters)).ToList();
            return result;

        }

    }

    /// <summary>
    /// Both the column, through the formatter's lowercase function, and the argument are
    /// lowercased, so 'Lobby' and 'LOBBY' find the same row; the result is null when no location
    /// matches.
    /// </summary>
    public async Task<Location?> GetByName(long companyId, string name)
    {
        using (var conn = GetConnection())
        {
            var sql = $"select * from location where {sqlFormatter.GetLowerCase("name")}=@name and companyid=@companyId";

            var result = await conn.QueryFirstOrDefaultAsync<Location?>(sql, this.logger, new { name = name?.ToLower(), companyId });
            return result;
        }
    }

    /// <summary>
    /// Uses the caller's connection and transaction, so the count also sees rows inserted earlier
    /// in the same uncommitted import; this lets Import reject a name repeated within one batch as
    /// well as one already stored.
    /// </summary>
    public async Task<bool> GetNameExists(long companyId, string name, System.Data.Common.DbConnection con, DbTransaction? transaction = null)
    {
        var sql = $"select count(id) from location where {sqlFormatter.GetLowerCase("name")}=@name AND companyid={companyId}";
        int count = await con.ExecuteScalarAsync<int>(sql, this.logger, new { name = name?.ToLower() }, transaction);
        return (count > 0);
    }
    /// <summary>
    /// The tag is uppercased before it is compared with rfidtag, which gets no case conversion, so
    /// a match needs the stored tag to be in upper case.
    /// </summary>
    public async Task<bool> GetRfidExists(long companyId, string rfid, System.Data.Common.DbConnection con, DbTransaction? transaction = null)
    {
        var sql = $"select count(id) from location where rfidtag=@rfid AND companyid={companyId}";

        int count = await con.ExecuteScalarAsync<int>(sql, this.logger, new { rfid = rfid?.ToUpper() }, transaction);
        return (count > 0);
    }
    /// <summary>
    /// Matches the tag exactly as passed, without the uppercasing done in GetRfidExists.
    /// </summary>
    public async Task<Location?> GetByRfidTag(long companyId, string rfidtag)
    {
        using (var conn = GetConnection())
        {

            var sql = @"select * from location where rfidtag=@rfidtag and companyid=@companyId";

            var result = await conn.QueryFirstOrDefaultAsync<Location?>(sql, this.logger, new { rfidtag, companyId });
            return result;
        }
    }

    /// <summary>
    /// Returns each distinct non-null site name, taken from all companies when companyId is null.
    /// </summary>
    public async Task<List<string>> GetSites(long? companyId)
    {
        using (var conn = GetConnection())
        {
            StringBuilder sql = new StringBuilder("SELECT DISTINCT location.site FROM location WHERE NOT location.site is NULL");
            if (companyId.HasValue)
            {
                sql.Append(" AND location.companyid=" + companyId.Value);
            }
            return (await conn.QueryAsync<string>(sql.ToString(), this.logger)).ToList();
        }
    }

    /// <summary>
    /// Inserts the rows without the duplicate name and tag checks that Import performs, so a
    /// duplicate shows up only if the insert itself throws. A failing row records the exception
    /// message, and the loop moves on to the next row.
    /// </summary>
    public async Task<string[]> ImportFast(IImportUpdatable? update, long companyId, Location[] entities, bool test, string madeBy)
    {
        string[] result = new string[entities.Length];

        using (var conn = GetConnection())
        {
            using (var trans = conn.BeginTransaction())
            {
                bool hasErrors = false;

                for (var i = 0; i < entities.Length; i++)
                {
                    var poco = entities[i];
                    string err = "";
                    try
                    {
                        if (string.IsNullOrWhiteSpace(poco.Name))
                        {
                            err = "Location Name must be set";
                        }
                        else
                        {
                            poco.ID = await this.Insert(companyId, poco, null, conn, trans);
                        }
                    }
                    catch (Exception ex)
                    {
                        err = ex.Message;
                    }
                    if (err.Length > 0)
                    {
                        hasErrors = true;
                    }
                    result[i] = err;
                    // Progress is computed before the current row counts as done, so for 4 rows
                    // the reports are 0, 25, 50 and 75, and the loop never reports 100.
                    var percentDone = (int)(i / (double)entities.Length * 100);

                    if (update != null)
                    {
                        update.UpdatePercentDone(percentDone);
                    }
                }

                // A test run or any row error rolls back every insert in the batch; the returned
                // messages still show which rows failed.
                if (test || hasErrors)
                {
                    trans.Rollback();
                }
                else
                {
                    trans.Commit();
                    // Audit notes are written only after the commit, through separate calls
                    // outside the transaction.
                    foreach (var poco in entities)
                    {
                        await this.auditRepository.NoteLocationChange(companyId, poco, "Add", madeBy);
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Same flow as ImportFast, with the duplicate checks run inside the transaction before each
    /// insert.
    /// </summary>
    public async Task<string[]> Import(IImportUpdatable? update, long companyId, Location[] entities, bool test, string madeBy)
    {
        string[] result = new string[entities.Length];

        using (var conn = GetConnection())
        {
            using (var trans = conn.BeginTransaction())
            {
                bool hasErrors = false;

                for (var i = 0; i < entities.Length; i++)
                {
                    var poco = entities[i];
                    string err = "";
                    try
                    {
                        if (string.IsNullOrWhiteSpace(poco.Name))
                        {
                            err = "Location Name must be set";
                        }
                        else
                        {
                            // The name check runs first, so a duplicate name throws before the tag
                            // is looked at; a null tag skips the tag check.
                            if (await this.GetNameExists(companyId, poco.Name, conn, trans))
                            {
                                throw new Exception("Name already exists.");
                            }
                            else if (poco.RfidTag != null)
                            {
                                if (await this.GetRfidExists(companyId, poco.RfidTag, conn, trans))
                                {
                                    throw new Exception("Rfid Tag already exists.");
                                }
                            }

                            poco.ID = await this.Insert(companyId, poco, null, conn, trans);
                        }
                    }
                    catch (Exception ex)
                    {
                        hasErrors = true;
                        err = ex.Message;
                    }
                    if (err.Length > 0)
                    {
                        hasErrors = true;
                    }
                    result[i] = err;

                    var percentDone = (int)(i / (double)entities.Length * 100);

                    if (update != null)
                    {
                        update.UpdatePercentDone(percentDone);
                    }
                }

                if (test || hasErrors)
                {
                    trans.Rollback();
                }
                else
                {
                    trans.Commit();
                    foreach (var poco in entities)
                    {
                        await this.auditRepository.NoteLocationChange(companyId, poco, "Add", madeBy);
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Sets the editor before the base insert so that LastModifiedBy is stored with the row, then
    /// records an Add audit note and returns the new id.
    /// </summary>
    public override async Task<long> Insert(long companyId, Location t, string madeBy)
    {
        t.LastModifiedBy = madeBy;

        t.ID = await base.Insert(companyId, t, madeBy);
        await this.auditRepository.NoteLocationChange(companyId, t, "Add", madeBy);
        return t.ID.Value;
    }

    /// <summary>
    /// Same pattern for edits: the editor is set first and an Edit note is written after the base
    /// update.
    /// </summary>
    public override async Task Update(long? companyId, Location t, string madeBy)
    {
        t.LastModifiedBy = madeBy;

        await base.Update(companyId, t, madeBy);
        await auditRepository.NoteLocationChange(companyId, t, "Edit", madeBy);
    }

    /// <summary>
    /// Each location is loaded and audited before the base delete, because it can no longer be read
    /// once deleted; ids with no matching location get no audit note but are still passed to the
    /// delete.
    /// </summary>
    public override async Task Delete(long companyId, long[] ids, string madeBy)
    {
        foreach (var id in ids)
        {
            var location = await Get(companyId, id);
            if (location != null)
            {
                await this.auditRepository.NoteLocationChange(companyId, location, "Delete", madeBy);
            }
        }

        await base.Delete(companyId, ids, madeBy);
    }
}
