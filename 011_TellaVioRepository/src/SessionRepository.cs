/*
 * Stores login sessions in the session table through Dapper, with each method opening its own
 * connection from the base class and disposing it when done. Insert creates a row and UpdateStamp
 * refreshes lastmodified to the database's current time. ValidateSession expires a single idle
 * session when it is read, while DeleteOld expires stale rows in bulk; both rely on UpdateStamp
 * keeping lastmodified current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using TellaVio.Entities;
using TellaVio.Entities.Libs;
using TellaVio.Repository.Interfaces;

namespace TellaVio.Repository 
{ 
    public class SessionRepository : Repository, ISessionRepository
    {
        /// <summary>
        /// Idle limit in minutes for ValidateSession, compared against TotalMinutes of the time
        /// since lastmodified.
        /// </summary>
        private const int SESSIONTIMEOUT = 10;

        public SessionRepository(DbOptions dbOptions, ISqlFormatter sqlFormatter) : base(dbOptions, sqlFormatter) { }

        public async Task Insert(Session session)
        {
            using (var conn = GetConnection())
            {
                await conn.ExecuteAsync("insert into session (ticketid, name, staysignedin) values (@TicketID, @Name, @StaySignedIn)",
                    new { session.TicketID, session.Name, session.StaySignedIn });
            }
        }

        public async Task UpdateStamp(string ticketId)
        {
            using (var conn = GetConnection())
            {
                sqlFormatter.GetCurrentTime(false);
                // The current-time expression from sqlFormatter goes into the SQL text, so the
                // database supplies the timestamp; the ticket stays a parameter.
                await conn.ExecuteAsync("update session set lastmodified=" + sqlFormatter.GetCurrentTime(false) + " where ticketid=@ticketId ", new { ticketId });
            }
        }

        public async Task<int> GetUserCount()
        {
            using (var conn = GetConnection())
            {
                // Counts only rows flagged as users.
                return await conn.QuerySingleAsync<int>("select count(id) from session WHERE isuser=@isUser", new { isUser = true });
            }
        }

        public async Task DeleteOld(int minutes)
        {
            using (var conn = GetConnection())
            {
                // The offset is negated so the cutoff lies in the past; for minutes = 30 the
                // cutoff is now minus 30 minutes, and rows modified before it are removed.
                var sql = "DELETE FROM session WHERE lastmodified < " + sqlFormatter.GetAddedMinutesFromNow(-1 * minutes, true);
                await conn.ExecuteAsync(sql);
            }
        }

        public async Task DeleteAll()
        {
           
                using (var conn = GetConnection())
                {
                    var sql = "DELETE FROM session";
                    await conn.ExecuteAsync(sql);
                }
   
        }

        public async Task FlagLicenseExceeded()
        {
            using (var conn = GetConnection())
            {
                var sql = "UPDATE session SET renewable=@renewable WHERE isuser=@isUser";
                // Marks every user session as not renewable; rows with isuser false keep their
                // flag.
                await conn.ExecuteAsync(sql, new { renewable = false, isUser = true });
            }
        }

        public async Task<List<string>> GetSessionNames()
        {
            using (var conn = GetConnection())
            {
                return (await conn.QueryAsync<string>("select name from session")).ToList();
            }
        }

        public async Task Delete(string ticket)
        {
            using (var conn = GetConnection())
            {
                await conn.ExecuteAsync("delete from session where ticketid=@ticket", new { ticket });
            }
        }
        /// <summary>
        /// Validates Session and deletes it if it has timed out
        /// </summary>
        /// <param name="ticketId">TicketId</param>
        /// <returns>Session object</returns>
        public async Task<Session> ValidateSession(string ticketId)
        {
            using (var conn = GetConnection())
            {
                var session = await conn.QueryFirstOrDefaultAsync<Session>("select * from session where ticketid=@ticketId", new { ticketId });

                if (session == null)
                {
                    return null;
                }

                // StaySignedIn sessions skip the timeout check and are never deleted here.
                if (session.StaySignedIn)
                {
                    return session;
                }

                // With the limit at 10, a session last modified 11 minutes ago is deleted and null
                // is returned, while one modified 9 minutes ago is returned unchanged.
                if ((DateTimeOffset.Now - session.LastModified).TotalMinutes > SESSIONTIMEOUT)
                {
                    await Delete(ticketId);
                    session = null;
                }

                return session;
            }
        }
    }
}
