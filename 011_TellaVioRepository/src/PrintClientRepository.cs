/*
 * Reads, creates, changes and removes print clients and their links to companies, using Dapper on
 * connections from the base repository. Each read runs one left-joined query that returns one row
 * per client–company pair, ordered by client id. It hands the rows to GetPrintClientsDynamic,
 * which folds them back into one PrintClient per id with its Companies filled. Insert and Update
 * write the printclient row first and then its printclientcompany link rows, using the client's ID
 * for the links.
 */
using TellaVio.Entities;
using TellaVio.Entities.Libs;
using TellaVio.Repository.Interfaces;
using TellaVio.Repository.Libs.Extensions;
using Dapper;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Dynamic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace TellaVio.Repository
{
    /// <summary>
    /// Database access and SQL dialect details come from the base Repository through GetConnection
    /// and sqlFormatter; this class adds only the print client queries.
    /// </summary>
    public class PrintClientRepository : Repository, IPrintClientRepository
    {

        /// <summary>
        /// Passed along with every query and command to the extension methods from Libs.Extensions.
        /// </summary>
        private readonly ILogger<PrintClientRepository> logger;
        public PrintClientRepository(DbOptions dbOptions, ISqlFormatter sqlFormatter, ILogger<PrintClientRepository> logger) : base(dbOptions, sqlFormatter)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Folds joined rows into clients by comparing each row's id with the previous row's, so
        /// rows of one client must be consecutive, which the callers' "order by id" ensures.
        /// Example: rows (5, company 1), (5, company 2), (7, no company) give two clients; client 5
        /// has two companies and client 7 has none. If the same id appeared again after a different
        /// id, a second PrintClient would be made for it.
        /// </summary>
        private List<PrintClient> GetPrintClientsDynamic(IEnumerable<dynamic> items)
        {
            List<PrintClient> printClients = new List<PrintClient>();
            // Holds the client built from the previous row; null means no row has been read yet.
            PrintClient printClient = null;
            Company company;

            foreach (dynamic item in items)
            {
                string printClientName = (string)item.name;
                long printClientID = (long)item.id;
                string username = (string)item.username;
                string password = (string)item.password;
                // Null when the left join found no printclientcompany row, meaning the client has
                // no company links.
                long? printClientCompanyCompanyId = (long?)item.printclientcompanycompanyid;
                DateTimeOffset? lastseen = (DateTimeOffset?)(item.lastseen);
                string machineName = (string)item.machinename;

                string companyName = (string)item.companyname;

                try
                {
                    // A new client starts only when the id changes. Later rows with the same id
                    // only add a company.
                    if (printClient == null || printClient.ID != printClientID)
                    {
                        printClient = new PrintClient
                        {
                            Name = printClientName,
                            ID = printClientID,
                            Username = username,
                            Password = password,
                            LastSeen = lastseen,
                            MachineName = machineName
                        };
                        printClients.Add(printClient);
                    }
                    // A client with no links still gets one row from the left join, so the client
                    // is kept but no Company is added for it.
                    if (printClientCompanyCompanyId.HasValue)
                    {
                        company = new Company
                        {
                            Name = companyName,
                            ID = printClientCompanyCompanyId
                        };
                        printClient.Companies.Add(company);
                    }
                }
                catch (Exception)
                {
                }
            }

            return printClients;
        }



        /// <summary>
        /// With companyID, this filters on the printclient table's own companyid column. Without
        /// it, all clients are returned.
        /// </summary>
        public async Task<List<PrintClient>> GetAll(long? companyID)
        {
            List<PrintClient> printClients = new List<PrintClient>();
            // The aliases printclientcompanycompanyid and companyname are the property names that
            // GetPrintClientsDynamic reads from each dynamic row.
            StringBuilder sql = new StringBuilder("select pc.*, pcc.companyid as printclientcompanycompanyid, c.name as companyname from printclient pc left join printclientcompany as pcc on pcc.printclientid=pc.id ")
                                        .Append("left join company as c on c.id=pcc.companyid");

            if (companyID.HasValue)
            {
                sql.Append(" WHERE pc.companyid=").Append(companyID);
            }
            // Ordering by id keeps each client's rows together for the grouping step; companyname
            // orders the companies within a client.
            sql.Append(" order by id asc, companyname asc");

            using (DbConnection conn = GetConnection())
            {
                IEnumerable<dynamic> items = await conn.QueryAsync(sql.ToString(), logger);

                printClients = GetPrintClientsDynamic(items);
            }
            return printClients;
        }

        /// <summary>
        /// Same query as GetAll, but the filter is on the link table, pcc.companyid. A client is
        /// returned if it is linked to the company, and only that company's link row is then
        /// included in its Companies.
        /// </summary>
        public async Task<List<PrintClient>> GetAllExtended(long? companyID)
        {
            List<PrintClient> printClients = new List<PrintClient>();
            StringBuilder sql = new StringBuilder("select pc.*, pcc.companyid as printclientcompanycompanyid, ")
                                        .Append("c.name as companyname from printclient pc left join printclientcompany as pcc on pcc.printclientid=pc.id ")
                                        .Append("left join company as c on c.id=pcc.companyid");

            if (companyID.HasValue)
            {
                sql.Append(" WHERE pcc.companyid=").Append(companyID);
            }
            sql.Append(" order by id asc, companyname asc");

            using (DbConnection conn = GetConnection())
            {
                IEnumerable<dynamic> items = await conn.QueryAsync(sql.ToString(), logger);

                printClients = GetPrintClientsDynamic(items);
            }
            return printClients;
        }

        /// <summary>
        /// Writes the client row, stores the returned key in printClient.ID, then adds one
        /// printclientcompany row for each entry in Companies. The link rows need the new id, so
        /// the client row must be inserted first.
        /// </summary>
        public async Task<long> Insert(PrintClient printClient)
        {
            using (DbConnection conn = GetConnection())
            {
                try
                {
                    StringBuilder sb = new StringBuilder("insert into printclient (companyid,username,password,name) VALUES (@CompanyID,@Username,@Password,@Name)");
                    // sqlFormatter.GetInsert adapts the insert to the database so it returns the
                    // generated "id" column, which ExecuteScalarAsync reads as a long.
                    string sql = sqlFormatter.GetInsert(sb.ToString(), "id");

                    // Dapper binds @CompanyID, @Username, @Password and @Name from the properties
                    // of printClient with the same names.
                    long newID = await conn.ExecuteScalarAsync<long>(sql, logger, printClient);

                    printClient.ID = newID;

                    foreach (Company company in printClient.Companies)
                    {
                        sb = new StringBuilder("INSERT INTO printclientcompany (printclientid, companyid) VALUES (@PrintClientID, @CompanyID)");

                        await conn.ExecuteAsync(sb.ToString(),
                                         logger,
                                          new { PrintClientID = printClient.ID, CompanyID = company.ID });
                    }

                    return newID;
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
        }

        /// <summary>
        /// Runs a delete on the printclient table only. The id is a long, so the text added to the
        /// statement is always a number.
        /// </summary>
        public async Task Delete(long id)
        {
            using (DbConnection conn = GetConnection())
            {
                try
                {
                    StringBuilder sb = new StringBuilder("DELETE FROM printclient WHERE id=" + id);

                    await conn.ExecuteAsync(sb.ToString(), logger);
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
        }

        /// <summary>
        /// Matches on both columns and returns the first client built from the rows. Because rows
        /// are ordered by id, that is the lowest id if several match, and null if none match.
        /// </summary>
        public async Task<PrintClient> GetByUsernamePassword(string username, string password)
        {
            PrintClient printClient = null;
            StringBuilder sql = new StringBuilder("select pc.*, pcc.companyid as printclientcompanycompanyid, c.name as companyname from printclient pc ")
                                    .Append("left join printclientcompany as pcc on pcc.printclientid=pc.id ")
                                    .Append("left join company as c on c.id=pcc.companyid WHERE pc.username=@username and pc.password=@password ")
                                    .Append(" order by id asc, companyname asc");

            using (DbConnection conn = GetConnection())
            {
                IEnumerable<dynamic> items = await conn.QueryAsync(sql.ToString(),
                                                        logger,
                                                        new
                                                        {
                                                            username = username,
                                                            password = password
                                                        });
                List<PrintClient> clients = GetPrintClientsDynamic(items);

                if (clients.Count > 0)
                {
                    return clients[0];
                }
            }
            return printClient;
        }

        /// <summary>
        /// Returns the client with the given id together with all its linked companies, or null
        /// when no row matches.
        /// </summary>
        public async Task<PrintClient> Get(long ID)
        {
            StringBuilder sql = new StringBuilder("select pc.*, pcc.companyid as printclientcompanycompanyid, c.name as companyname from printclient pc ")
                                    .Append("left join printclientcompany as pcc on pcc.printclientid=pc.id ")
                                    .Append("left join company as c on c.id=pcc.companyid WHERE pc.id=@ID ").Append("order by id asc, companyname asc");

            using (DbConnection conn = GetConnection())
            {
                IEnumerable<dynamic> items = await conn.QueryAsync(sql.ToString(),
                                                        logger,
                                                        new
                                                        {
                                                            ID = ID
                                                        });
                List<PrintClient> clients = GetPrintClientsDynamic(items);

                if (clients.Count > 0)
                {
                    return clients[0];
                }
            }
            return null;
        }

        /// <summary>
        /// Sets machineName and lastseen for one client. The timestamp comes from
        /// sqlFormatter.GetCurrentTime, so it is set in the SQL statement rather than passed in
        /// from the application.
        /// </summary>
        public async Task UpdateLastSeen(long ID, string machineName)
        {
            using (DbConnection conn = GetConnection())
            {
                try
                {
                    StringBuilder sb = new StringBuilder("UPDATE printclient SET machineName=@machineName, lastseen=").Append(sqlFormatter.GetCurrentTime(false)).Append(" WHERE id=").Append(ID);

                    await conn.ExecuteAsync(sb.ToString(),
                                logger,
                                new
                                {
                                    machineName = machineName
                                });
                }
                catch (Exception e)
                {

                }
            }
        }

        /// <summary>
        /// Replaces the client's fields and its whole set of company links. The old links are
        /// deleted and then one link is inserted for each entry in Companies, so an empty Companies
        /// list leaves the client with no links. The printclient table's own companyid column is
        /// not changed here.
        /// </summary>
        public async Task Update(PrintClient printClient)
        {
            using (DbConnection conn = GetConnection())
            {
                try
                {
                    StringBuilder sb = new StringBuilder("UPDATE printclient SET username=@Username,password=@Password,name=@Name WHERE id=@ID");

                    await conn.ExecuteAsync(sb.ToString(),
                                logger,
                                printClient);

                    // Removing every existing link before inserting means companies that were
                    // dropped from the list disappear, and the links that remain are not inserted
                    // twice.
                    string sql = "DELETE FROM printclientcompany WHERE printclientid=@ID";

                    await conn.ExecuteAsync(sql,
                                logger,
                                new { ID = printClient.ID });

                    foreach (Company company in printClient.Companies)
                    {
                        sb = new StringBuilder("INSERT INTO printclientcompany (printclientid, companyid) VALUES (@PrintClientID, @CompanyID)");

                        await conn.ExecuteAsync(sb.ToString(),
                                        logger,
                                        new { PrintClientID = printClient.ID, CompanyID = company.ID });
                    }
                }
                catch (Exception e)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Looks the client up by username only, with the same first-row result as
        /// GetByUsernamePassword; it returns null when no client has that username.
        /// </summary>
        public async Task<PrintClient> GetByUsername(string username)
        {
            PrintClient printClient = null;
            StringBuilder sql = new StringBuilder("select pc.*, pcc.companyid as printclientcompanycompanyid, c.name as companyname from printclient pc ")
                                    .Append("left join printclientcompany as pcc on pcc.printclientid=pc.id ")
                                    .Append("left join company as c on c.id=pcc.companyid WHERE pc.username=@username ")
                                    .Append(" order by id asc, companyname asc");

            using (DbConnection conn = GetConnection())
            {
                IEnumerable<dynamic> items = await conn.QueryAsync(sql.ToString(),
                                                        logger,
                                                        new
                                                        {
                                                            username = username
                                                        });
                List<PrintClient> clients = GetPrintClientsDynamic(items);

                if (clients.Count > 0)
                {
                    return clients[0];
                }
            }
            return printClient;
        }
    }
}
