/*
 * Implements the OAuth token endpoint logic for the OWIN authorization server set up at startup. A
 * client is accepted only when its id matches the ClientId app setting. A password grant succeeds
 * only for the single UserName and Password pair in app settings. A refresh must come from the
 * same client the token was issued to. Client validation stores an allowed origin in the OWIN
 * context, and the password grant reads it back for its CORS header. Properties set on the
 * password ticket carry into refresh tokens and are echoed in every token response.
 */
using Microsoft.Owin.Security.OAuth;
using System;
using System.Configuration;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Linq;
using Microsoft.Owin.Security;
using System.Collections.Generic;

namespace API.GalraNo.com.Providers {
    public class AuthorizationServerProvider : OAuthAuthorizationServerProvider {
        public override Task ValidateClientAuthentication(OAuthValidateClientAuthenticationContext context) {
            string clientId = string.Empty;
            string clientSecret = string.Empty;
            // Credentials from the Basic authentication header are tried first, and form-posted
            // client credentials are the fallback.
            if(!context.TryGetBasicCredentials(out clientId, out clientSecret)) {
                context.TryGetFormCredentials(out clientId, out clientSecret);
            }

            // The check uses context.ClientId, which the Try calls above fill in. A request with
            // no client id, or with any other value, is rejected.
            if(context.ClientId == null || context.ClientId != ConfigurationManager.AppSettings["ClientId"])        {
                context.SetError("invalid_clientId", "ClientId can't be null and must be valid.");
                return Task.FromResult<object>(null);
            }

            // GrantResourceOwnerCredentials reads this value back to set
            // Access-Control-Allow-Origin.
            context.OwinContext.Set<string>("as:clientAllowedOrigin", "*");
            context.Validated();

            return Task.FromResult<object>(null);
        }

        public override async Task GrantResourceOwnerCredentials(OAuthGrantResourceOwnerCredentialsContext context) {
            var allowedOrigin = context.OwinContext.Get<string>("as:clientAllowedOrigin");

            if(allowedOrigin == null) allowedOrigin = "*";

            // The header is added before the credential check, so error responses carry it too.
            // The token endpoint answers before the CORS middleware registered later in Startup
            // runs, so that middleware never sets it.
            context.OwinContext.Response.Headers.Add("Access-Control-Allow-Origin", new[] { allowedOrigin });

            // The user name and password are compared as exact, case-sensitive strings against app
            // settings.
            if(context.UserName != ConfigurationManager.AppSettings["UserName"] || context.Password != ConfigurationManager.AppSettings["Password"]) {
                context.SetError("invalid_grant", "The user name or password is incorrect.");
                return;
            }

            var identity = new ClaimsIdentity(context.Options.AuthenticationType);
            identity.AddClaim(new Claim(ClaimTypes.Name, context.UserName));
            identity.AddClaim(new Claim(ClaimTypes.Role, "user"));
            identity.AddClaim(new Claim("sub", context.UserName));

            // Both entries are copied into the refresh token and echoed by TokenEndpoint.
            // GrantRefreshToken compares as:client_id, which is stored as an empty string when the
            // client id is null.
            var props = new AuthenticationProperties(new Dictionary<string, string>
                {
                    { 
                        "as:client_id", (context.ClientId == null) ? string.Empty : context.ClientId
                    },
                    { 
                        "userName", context.UserName
                    }
                });

            var ticket = new AuthenticationTicket(identity, props);
            context.Validated(ticket);
        }

        public override Task GrantRefreshToken(OAuthGrantRefreshTokenContext context) {
            // The indexer throws if as:client_id is absent, but tickets issued by
            // GrantResourceOwnerCredentials always contain it.
            var originalClient = context.Ticket.Properties.Dictionary["as:client_id"];
            var currentClient = context.ClientId;

            if(originalClient != currentClient) {
                context.SetError("invalid_clientId", "Refresh token is issued to a different clientId.");
                return Task.FromResult<object>(null);
            }

            // Change auth ticket for refresh token requests
            var newIdentity = new ClaimsIdentity(context.Ticket.Identity);

            // Removing any earlier newClaim before adding it again keeps a single copy across
            // repeated refreshes.
            var newClaim = newIdentity.Claims.Where(c => c.Type == "newClaim").FirstOrDefault();
            if(newClaim != null) {
                newIdentity.RemoveClaim(newClaim);
            }
            newIdentity.AddClaim(new Claim("newClaim", "newValue"));

            // Reusing the original properties keeps as:client_id and userName available for the
            // next refresh.
            var newTicket = new AuthenticationTicket(newIdentity, context.Ticket.Properties);
            context.Validated(newTicket);

            return Task.FromResult<object>(null);
        }

        public override Task TokenEndpoint(OAuthTokenEndpointContext context) {
            // Each ticket property becomes a top-level field in the JSON token response, alongside
            // access_token.
            foreach(KeyValuePair<string, string> property in context.Properties.Dictionary) {
                context.AdditionalResponseParameters.Add(property.Key, property.Value);
            }

            return Task.FromResult<object>(null);
        }
    }
}
