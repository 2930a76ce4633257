/*
 * Stores file content as text in the filedata table, scoped by company id, and reads it back. The
 * image helpers treat that text as base64 and use ImageSharp to report an image's dimensions or
 * format. Each method opens its own connection through the base Repository's GetConnection and
 * disposes it before returning, so no connection state is shared between calls. RemoveUnassociated
 * prunes rows that no plugin, asset or map area refers to.
 */
namespace TellaVio.Repository
{
    using TellaVio.Entities;
    using TellaVio.Entities.Libs;
    using TellaVio.Repository.Interfaces;
    using TellaVio.Repository.Libs.Extensions;
    using Microsoft.Extensions.Logging;
    using System;
    using System.Data.Common;
    using System.IO;
    using System.Text;
    using System.Threading.Tasks;

    public class FileDataRepository : Repository, IFileDataRepository
    {
        private readonly ILogger<FileDataRepository> logger;

        public FileDataRepository(DbOptions dbOptions, ISqlFormatter sqlFormatter, ILogger<FileDataRepository> logger) : base(dbOptions, sqlFormatter)
        {
            this.logger = logger;
        }

        /// <summary>
        /// The company condition means an id belonging to another company deletes nothing, and no
        /// error is raised.
        /// </summary>
        public async Task Delete(long companyID, long id)
        {
            using (DbConnection conn = GetConnection())
            {
                string sql = $"delete from filedata where id=@id AND companyid={companyID}";
                await conn.ExecuteAsync(sql, logger, new { id = id });
            }
        }
        
        /// <summary>
        /// A null companyID drops the company condition, so the row is fetched by id alone; with no
        /// matching row the result is null.
        /// </summary>
        public async Task<string> Get(long? companyID, long id)
        {
            using (DbConnection conn = GetConnection())
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("SELECT data from filedata WHERE id=@id ");
                if (companyID.HasValue)
                {
                    sb.Append("AND companyid=").Append(companyID);
                }
                return await conn.QuerySingleOrDefaultAsync<string>(sb.ToString(), logger, new { id = id });
            }
        }       
        /// <summary>
        /// Looks the row up by id with no company condition, decodes the base64 text and formats
        /// the dimensions as width 'x' height, so an 800 by 600 image gives "800x600". A missing
        /// row yields null text, which Convert.FromBase64String rejects with ArgumentNullException.
        /// </summary>
        public async Task<string> GetImageSize(long id)
        {
            using (DbConnection conn = GetConnection())
            {
                string dataEncoded = await conn.QuerySingleOrDefaultAsync<string>("select data from filedata where id=@id", logger, new { id = id });
                
                byte[] data = Convert.FromBase64String(dataEncoded);
                using (MemoryStream stream = new MemoryStream(data, 0, data.Length))
                {
                    

                    try
                    {
                        SixLabors.ImageSharp.IImageInfo info = SixLabors.ImageSharp.Image.Identify(stream);
                        Console.WriteLine($"Width: {info.Width}");
                        Console.WriteLine($"Height: {info.Height}");

                        int width = info.Width;
                        int height = info.Height;

                        return $"{width}x{height}";
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
            }
        }        
        /// <summary>
        /// Returns the detected format's default MIME type, lower-cased, with the "image/" prefix
        /// removed, so "image/png" becomes "png". A MIME type without that prefix raises an
        /// exception instead.
        /// </summary>
        public async Task<string> GetImageType(long id)
        {
            using (DbConnection conn = GetConnection())
            {
                string dataEncoded = await conn.QuerySingleOrDefaultAsync<string>("select data from filedata where id=@id", logger, new { id = id });

                byte[] data = Convert.FromBase64String(dataEncoded);
                using (MemoryStream stream = new MemoryStream(data, 0, data.Length))
                {
                    try
                    {                        
                        var dt = SixLabors.ImageSharp.Image.DetectFormat(stream);
                        string mimeType = dt.DefaultMimeType.ToLower();
                        if (mimeType.StartsWith("image/"))
                        {
                            return mimeType.Replace("image/", "");
                        }
                        throw new Exception("Unexpected mime type");
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
            }
        }
        /// <summary>
        /// SqlFormatter.GetInsert rewrites the statement for the generated "id" column, and the
        /// scalar it returns is read as the new row's id.
        /// </summary>
        public async Task<long> Insert(long companyID, string data)
        {
            using (DbConnection conn = GetConnection())
            {
                string sql = "insert into filedata (data, companyid) values (@data,@companyID)";
                sql = SqlFormatter.GetInsert(sql, "id");
                long id = await conn.ExecuteScalarAsync<long>(sql, logger, new { data, companyID });
                return id;
            }
        }
        /// <summary>
        /// As with Delete, a company mismatch updates zero rows without an error.
        /// </summary>
        public async Task Update(long companyID, long id, string data)
        {
            using (DbConnection conn = GetConnection())
            {
                string sql = $"update filedata set data=@data WHERE id=@id AND companyid={companyID}";
                await conn.ExecuteAsync(sql, logger, new { id = id, data = data });
            }
        }

        /// <summary>
        /// Returns the highest id, limited to one company when companyID is given, or null when
        /// there are no rows; GetLimitX restricts the ordered query to one row.
        /// </summary>
        public async Task<long?> GetMostRecent(long? companyID)
        {
            using (DbConnection conn = GetConnection())
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("select id FROM filedata ");

                if (companyID.HasValue)
                {
                    sb.Append("WHERE companyid=" + companyID.Value.ToString());
                }

                // The leading space keeps ORDER BY apart from the company condition appended just
                // before it.
                sb.Append(" ORDER BY id DESC");

                string sql = SqlFormatter.GetLimitX(sb.ToString(), 1);

                var res = await conn.QueryFirstOrDefaultAsync<long?>(sql, logger);
                return res;
            }
        }

        /// <summary>
        /// Deletes, across all companies, every filedata row whose id appears in no plugin, asset
        /// or maparea filedataid. The left joins leave each joined id null exactly when no such
        /// reference exists.
        /// </summary>
        public async Task RemoveUnassociated()
        {
            using (DbConnection conn = GetConnection())
            {
                StringBuilder sb = new StringBuilder("delete from filedata where id in (select fd.id as filedataid from filedata fd ");
                sb.Append("left join plugin on plugin.filedataid = fd.id ")
                  .Append("left join asset on asset.filedataid = fd.id ")
                  .Append("left join maparea on maparea.filedataid = fd.id ")
                  .Append("WHERE plugin.id is null and asset.id is null and maparea.id is null)");
                await conn.ExecuteAsync(sb.ToString(), logger);
            }
        }
    }
}
