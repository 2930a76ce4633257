/*
 * Typed client for system user endpoints on the shared base client. Lookups by card id or RFID tag
 * put the value in the path, and email and username lookups send it as a query parameter. Two
 * checks read a yes or no answer from the service. Credential validation posts a body and returns
 * the matching user.
 */
using TellaVio.Client.Libs;
using TellaVio.Client.Interface;
using TellaVio.Entities;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace TellaVio.Client
{
    public class UserClient : BaseClient<Sysuser>, ISysuserRepository
    {
        public UserClient(ServiceOptions serviceOptions,AuthToken authToken) : base(serviceOptions,authToken)
        {
        }

        protected override string ServiceName => "User";

        protected override string ServicesName => "Users";

        public async Task<Sysuser> GetByCardId(string cardId)
        {
            return await DoGet<Sysuser>(ServiceName, $"Card/{cardId}");
        }

        public async Task<Sysuser> GetByEmail(string email)
        {
            // Email is sent as a query parameter, not as a path segment like the card and tag
            // lookups.
            return await DoGet<Sysuser>(ServiceName, "Email", new QueryParam("email", email));
        }

        public async Task<Sysuser> GetByRfidTag(string rfidTag)
        {
            return await DoGet<Sysuser>(ServiceName, $"RfidTag/{rfidTag}");
        }

        public async Task<Sysuser> GetByUsername(string username)
        {
            return await DoGet<Sysuser>(ServiceName, "Username", new QueryParam("username", username));
        }

        public async Task<bool> InventoryLimitedUser()
        {
            return await DoGet<bool>(ServiceName, "InventoryLimitedUser");
        }

        public async Task<bool> UsernameExists(string username)
        {
            return await DoGet<bool>(ServiceName, "Exists", new QueryParam("username", username));
        }

        public async Task<Sysuser> ValidateUsernamePassword(string username, string password)
        {
            // Username and password go in the POST body as an anonymous object, so they stay out
            // of the route and the query string.
            return await DoPost<Sysuser>(ServiceName, "Validate", new { Username = username, Password = password });
        }
    }
}
