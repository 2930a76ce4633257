/*
 * Immutable message that pairs an access token with its expiry time; both are set at construction
 * and are read-only afterwards.
 */
using TellaVio.Entities;
using System;

namespace TellaVio.Client.Libs
{
    public class NewAccessTokenMessage
    {
        public NewAccessTokenMessage(string accessToken, DateTime expires)
        {
            AccessToken = accessToken;
            Expires = expires;
        }

        public string AccessToken { get; }
        public DateTime Expires { get; }
    }
}
