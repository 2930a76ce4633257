/*
 * Stores and retrieves file payloads as strings by numeric ID, looks up image size and the most
 * recent ID, and purges unassociated data at the collection level. Single-record calls use the
 * singular resource name with the ID as the sub-path, and the purge uses the plural name.
 */
using System.Threading.Tasks;
using TellaVio.Client.Interface;
using TellaVio.Client.Libs;

namespace TellaVio.Client
{
    public class FileDataClient : EntityClient<FileDataClient>, IFileDataRepository
    {
        public FileDataClient(ServiceOptions serviceOptions, AuthToken authToken) : base(serviceOptions, authToken)
        {
        }

        protected string ServiceName
        {
            get { return "FileData"; }
        }

        protected string ServicesName
        {
            get { return "FileDatas"; }
        }

        public async Task Delete(long id)
        {
            await DoDelete(ServiceName, id.ToString());
        }

        public async Task<string> Get(long id)
        {
            // Calls the non-generic DoGet overload and returns its string result as it is.
            return await DoGet(ServiceName, id.ToString());
        }

        public async Task<string> GetImageSize(long id)
        {
            return await DoGet<string>(ServiceName, "ImageSize/" + id);
        }

        public async Task<long?> GetMostRecent()
        {
            // The long? type lets a null result pass through to the caller.
            return await DoGet<long?>(ServiceName, "MostRecent");
        }

        public async Task<long> Insert(string data)
        {
            return await DoPost<long>(ServiceName, "", data);
        }

        public async Task Update(long id, string data)
        {
            await DoPost<long>(ServiceName, id.ToString(), data);
        }

        public async Task RemoveUnassociated()
        {
            await DoDelete(ServicesName, "Unassociated");
        }
    }
}
