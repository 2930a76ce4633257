/*
 * Stores tenant companies with plain SQL over the COMPANY table. Unlike the generic repositories
 * it derives from Repository and keeps its own logger, which every query passes to the connection
 * extensions. Insert consults the license settings and the current company count before adding a
 * row.
 */
using TellaVio.Entities;
using TellaVio.Entities.Exceptions;
using TellaVio.Entities.Libs;
using TellaVio.Repository.Interfaces;
using TellaVio.Repository.Libs;
using TellaVio.Repository.Libs.Extensions;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TellaVio.Repository
{
    public class CompanyRepository : Repository, ICompanyRepository
    {
        private readonly IApplicationSettingRepository appSettingRepository;
        private readonly ILogger<CompanyRepository> logger;

        public CompanyRepository(DbOptions dbOptions, ISqlFormatter sqlFormatter, IApplicationSettingRepository appSettingRepository, ILogger<CompanyRepository> logger)
            : base(dbOptions, sqlFormatter)
        {
            this.appSettingRepository = appSettingRepository;
            this.logger = logger;
        }

        public async Task<List<Company>> GetAll()
        {
            using (var conn = this.GetConnection())
            {
                return (await conn.QueryAsync<Company>("SELECT * FROM COMPANY", this.logger)).ToList();
            }
        }

        public async Task<Company> Get(long id)
        {
            using (var conn = this.GetConnection())
            {
                return (await conn.QueryFirstOrDefaultAsync<Company>("SELECT * FROM COMPANY WHERE id=@id", this.logger, new { id = id }));
            }
        }

        public async Task<int> GetCount()
        {
            using (var conn = this.GetConnection())
            {
                return await conn.QueryFirstOrDefaultAsync<int>("SELECT count(id) FROM COMPANY", this.logger);
            }
        }
        /// <summary>
        /// Inserting requires a license seat value of -1 and fewer existing companies than the
        /// tenant limit. For example, with a limit of 3, two existing companies allow a third
        /// insert, while three make it throw.
        /// </summary>
        public async Task<long> Insert(Company company)
        {
            using (var conn = this.GetConnection())
            {
                var license = await appSettingRepository.GetLicenseSeats();
                if (license != -1)
                    throw new TellaVioException("Multi-Tenant functionality is only enabled for Enterprise Licenses.");

                var tenants = await appSettingRepository.GetLicenseTenants();
                // GetCount opens its own connection while this method's connection stays open.
                var count = await this.GetCount();
                if (count >= tenants)
                    throw new TellaVioException($"Your license only allows for {tenants} company tenants.");

                // The formatter wraps the insert so that the scalar result is read as the new
                // company's id.
                string sql = sqlFormatter.GetInsert("insert into company (name) values (@Name)", "id");
                return await conn.ExecuteScalarAsync<long>(sql, this.logger, company);
            }
        }
        public async Task Update(Company company)
        {
            using (var conn = this.GetConnection())
            {
                string sql = "update company set name=@Name WHERE id=@ID";
                sql = sqlFormatter.GetInsert(sql, "id");
                await conn.ExecuteAsync(sql, this.logger, company);
            }
        }

        /// <summary>
        /// Deletes by id alone, with no checks on dependent data in this method.
        /// </summary>
        public async Task Delete(long id)
        {
            using (var conn = this.GetConnection())
            {
                string sql = "DELETE FROM company WHERE id=@id";
                await conn.ExecuteAsync(sql, this.logger, new { id = id });
            }
        }
    }
}
