/*
 * Authenticates requests from an HTTP Basic Authorization header. The credentials are checked
 * first as a reader through the data cache, then as a system user through the user repository.
 * Endpoints with allow-anonymous metadata skip the check entirely. Every failure returns an
 * authentication failure with a short reason. A match produces a ticket whose claims carry the
 * username and the company id of whichever account matched, plus a reader id when the match was a
 * reader. Challenges answer with a WWW-Authenticate: Basic header.
 */
using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs.Caching;
using TellaVio.Web.Libs.Exceptions;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace TellaVio.Web.Libs.Handlers;

public class BasicAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
{
    private readonly IDataCache dataCache;

    private readonly IReaderRepository readerRepository;
    private readonly ISysuserRepository userRepository;

    public BasicAuthenticationHandler(IOptionsMonitor<AuthenticationSchemeOptions> options,
        ILoggerFactory logger, UrlEncoder encoder, ISystemClock clock, IDataCache dataCache,
        IReaderRepository readerRepository, ISysuserRepository userRepository)
        : base(options, logger, encoder, clock)
    {
        this.dataCache = dataCache;
        this.readerRepository = readerRepository;
        this.userRepository = userRepository;
    }

    protected override async Task HandleChallengeAsync(AuthenticationProperties properties)
    {
        // The header is set before the base challenge runs, so the response that the base writes
        // carries the Basic scheme and a client knows which credentials to send.
        Response.Headers["WWW-Authenticate"] = "Basic";
        Logger.LogInformation("Basic Auth Handler - Challenged");
        await base.HandleChallengeAsync(properties);
    }

    protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        var endpoint = Context.GetEndpoint();
        // Returning NoResult rather than Fail keeps anonymous endpoints reachable without any
        // Authorization header.
        if (endpoint?.Metadata?.GetMetadata<IAllowAnonymous>() != null)
        {
            return AuthenticateResult.NoResult();
        }

        if (!Request.Headers.ContainsKey("Authorization"))
        {
            return AuthenticateResult.Fail("Missing Authorization Header");
        }

        Sysuser user = null;
        long? companyId = null; //set when a reader or user is found
        Reader reader;
        string username;
        try
        {
            var authHeader = AuthenticationHeaderValue.Parse(Request.Headers["Authorization"]);
            if (authHeader.Scheme != "Basic")
            {
                Logger.LogInformation($"BasicAuthHandler.HandleAuth - Scheme not basic");
                return AuthenticateResult.Fail("Invalid Authorization Header");
            }

            // A parameter that is not valid Base64 throws here and lands in the catch below. A
            // decoded value with no colon also throws there, when credentials[1] is read.
            var bytes = Convert.FromBase64String(authHeader.Parameter);
            // Splitting into at most two parts keeps any further colons in the password; for
            // example "dev:a:b" gives username "dev" and password "a:b".
            var credentials = Encoding.UTF8
                .GetString(bytes).Split(new[] { ':' }, 2);
            username = credentials[0];
            var password = credentials[1];

            //check reader first
            reader = await dataCache.GetReader(username, password);
            if (reader != null)
            {
                // CompanyID.Value throws when the matched reader has no company, and the catch
                // then reports an invalid header.
                companyId = reader.CompanyID.Value;
            }
            else
            {
                // The user lookup runs only when no reader matched, so credentials valid for both
                // always authenticate as the reader.
                user = await userRepository.ValidateUsernamePassword(username, password);
                if (user != null)
                {
                    companyId = user.CompanyID.Value;
                }
            }
        }
        catch (Exception ex)
        {
            Logger.LogInformation($"BasicAuthHandler.HandleAuth Got Exception-{ex.FullMessage()}");
            return AuthenticateResult.Fail("Invalid Authorization Header");
        }

        // Both still null means neither lookup matched the username and password.
        if (user == null && reader == null)
        {
            Logger.LogInformation("BasicAuthHandler.HandleAuth Invalid Username or Password");
            return AuthenticateResult.Fail("Invalid Username or Password");
        }

        // Every authenticated principal, reader or user, receives the same tellavioadmin claim.
        // The first and last entries use the standard name-identifier and name claim types.
        var claims = new List<Claim>
        {
            new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier", username),
            new Claim("tellavioadmin", "tellavioadmin"),
            new Claim("cmpid", companyId.ToString()),
            new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name", username)
        };
        if (reader != null)
        {
            // Only reader logins get a readerid claim, so its presence tells a reader login apart
            // from a user login.
            claims.Add(new Claim("readerid", reader.ID.Value.ToString()));
        }

        var identity = new ClaimsIdentity(claims, Scheme.Name);
        var principal = new ClaimsPrincipal(identity);
        var ticket = new AuthenticationTicket(principal, Scheme.Name);
        return AuthenticateResult.Success(ticket);
    }
}
