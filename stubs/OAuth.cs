// Stand-in for Microsoft.Owin.Security.OAuth (not served by any registry here): the resource owner
// password and refresh token grants at the token endpoint, run through the project's provider, and
// the bearer check that turns a valid access token into the request's principal.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Infrastructure;
using Newtonsoft.Json;
using Owin;

namespace Microsoft.Owin.Security.OAuth
{
    /// <summary>
    /// Here the options have no authorize endpoint and no token formats. In Katana they include
    /// AuthorizeEndpointPath and AccessTokenFormat; here tokens are always sealed with the fixed
    /// formats in OAuthExtensions.
    /// </summary>
    public class OAuthAuthorizationServerOptions
    {
        public bool AllowInsecureHttp { get; set; }
        public PathString TokenEndpointPath { get; set; }
        public TimeSpan AccessTokenExpireTimeSpan { get; set; } = TimeSpan.FromMinutes(20);
        public OAuthAuthorizationServerProvider Provider { get; set; }
        public AuthenticationTokenProvider RefreshTokenProvider { get; set; }
        public string AuthenticationType { get; set; } = "Bearer";
    }

    /// <summary>
    /// Carries no settings here. Katana's bearer options hold AccessTokenFormat, Provider and
    /// AuthenticationMode, while this stub's bearer check always uses the fixed access-token
    /// format.
    /// </summary>
    public class OAuthBearerAuthenticationOptions
    {
    }

    public class OAuthAuthorizationServerProvider
    {
        public virtual Task ValidateClientAuthentication(OAuthValidateClientAuthenticationContext context)
        {
            return Task.FromResult<object>(null);
        }

        public virtual Task GrantResourceOwnerCredentials(OAuthGrantResourceOwnerCredentialsContext context)
        {
            return Task.FromResult<object>(null);
        }

        public virtual Task GrantRefreshToken(OAuthGrantRefreshTokenContext context)
        {
            context.Validated(context.Ticket);
            return Task.FromResult<object>(null);
        }

        public virtual Task TokenEndpoint(OAuthTokenEndpointContext context)
        {
            return Task.FromResult<object>(null);
        }
    }

    public abstract class BaseValidatingContext
    {
        protected BaseValidatingContext(IOwinContext owinContext, OAuthAuthorizationServerOptions options)
        {
            OwinContext = owinContext;
            Options = options;
        }

        public IOwinContext OwinContext { get; }
        public OAuthAuthorizationServerOptions Options { get; }
        public bool IsValidated { get; private set; }
        public string Error { get; private set; }
        public string ErrorDescription { get; private set; }
        public AuthenticationTicket Ticket { get; protected set; }

        public void Validated()
        {
            IsValidated = true;
            Error = null;
        }

        /// <summary>
        /// This stub has only the ticket overload. Katana's grant contexts also accept a
        /// ClaimsIdentity through Validated(identity).
        /// </summary>
        public void Validated(AuthenticationTicket ticket)
        {
            Ticket = ticket;
            Validated();
        }

        public void SetError(string error, string errorDescription)
        {
            Error = error;
            ErrorDescription = errorDescription;
            IsValidated = false;
        }
    }

    public class OAuthValidateClientAuthenticationContext : BaseValidatingContext
    {
        public OAuthValidateClientAuthenticationContext(IOwinContext owinContext, OAuthAuthorizationServerOptions options)
            : base(owinContext, options)
        {
        }

        public string ClientId { get; private set; }

        public bool TryGetBasicCredentials(out string clientId, out string clientSecret)
        {
            clientId = clientSecret = null;
            var authorization = OwinContext.HttpContext.Request.Headers["Authorization"];
            if (authorization == null || !authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            try
            {
                var pair = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6).Trim()));
                var separator = pair.IndexOf(':');
                if (separator < 0)
                {
                    return false;
                }
                clientId = ClientId = pair.Substring(0, separator);
                clientSecret = pair.Substring(separator + 1);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        public bool TryGetFormCredentials(out string clientId, out string clientSecret)
        {
            var form = OwinContext.HttpContext.Request.Form;
            clientId = form["client_id"];
            clientSecret = form["client_secret"];
            if (string.IsNullOrEmpty(clientId))
            {
                return false;
            }
            ClientId = clientId;
            return true;
        }
    }

    public class OAuthGrantResourceOwnerCredentialsContext : BaseValidatingContext
    {
        public OAuthGrantResourceOwnerCredentialsContext(IOwinContext owinContext, OAuthAuthorizationServerOptions options, string clientId, string userName, string password)
            : base(owinContext, options)
        {
            ClientId = clientId;
            UserName = userName;
            Password = password;
        }

        public string ClientId { get; }
        public string UserName { get; }
        public string Password { get; }
    }

    public class OAuthGrantRefreshTokenContext : BaseValidatingContext
    {
        public OAuthGrantRefreshTokenContext(IOwinContext owinContext, OAuthAuthorizationServerOptions options, AuthenticationTicket ticket, string clientId)
            : base(owinContext, options)
        {
            Ticket = ticket;
            ClientId = clientId;
        }

        public string ClientId { get; }
    }

    public class OAuthTokenEndpointContext
    {
        public OAuthTokenEndpointContext(AuthenticationTicket ticket)
        {
            Properties = ticket.Properties;
            AdditionalResponseParameters = new Dictionary<string, object>(StringComparer.Ordinal);
        }

        public AuthenticationProperties Properties { get; }
        public IDictionary<string, object> AdditionalResponseParameters { get; }
    }

    public static class OAuthExtensions
    {
        static readonly TicketDataFormat AccessTokenFormat = new TicketDataFormat("access_token");
        static readonly TicketDataFormat RefreshTokenFormat = new TicketDataFormat("refresh_token");

        /// <summary>
        /// Serves only the password and refresh_token grants at the token endpoint. Katana's server
        /// also handles the authorize endpoint and the authorization_code and client_credentials
        /// grants.
        /// </summary>
        public static IAppBuilder UseOAuthAuthorizationServer(this IAppBuilder app, OAuthAuthorizationServerOptions options)
        {
            return app.Use(context =>
            {
                var request = context.HttpContext.Request;
                if (request.HttpMethod != "POST" || !string.Equals(request.Path, options.TokenEndpointPath.Value, StringComparison.OrdinalIgnoreCase)
                    || (!options.AllowInsecureHttp && !request.IsSecureConnection))
                {
                    return false;
                }
                WriteTokenResponse(context, options);
                return true;
            });
        }

        public static IAppBuilder UseOAuthBearerAuthentication(this IAppBuilder app, OAuthBearerAuthenticationOptions options)
        {
            return app.Use(context =>
            {
                var authorization = context.HttpContext.Request.Headers["Authorization"];
                if (authorization == null || !authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
                var ticket = AccessTokenFormat.Unprotect(authorization.Substring(7).Trim());
                // This stub rejects a ticket with no ExpiresUtc. Katana's bearer handler accepts
                // such a ticket and refuses only tickets whose expiry has passed.
                if (ticket != null && ticket.Properties.ExpiresUtc > DateTimeOffset.UtcNow)
                {
                    var principal = new ClaimsPrincipal(ticket.Identity);
                    context.HttpContext.User = principal;
                    Thread.CurrentPrincipal = principal;
                }
                return false;
            });
        }

        static void WriteTokenResponse(IOwinContext context, OAuthAuthorizationServerOptions options)
        {
            var form = context.HttpContext.Request.Form;
            var clientContext = new OAuthValidateClientAuthenticationContext(context, options);
            options.Provider.ValidateClientAuthentication(clientContext).Wait();
            if (!clientContext.IsValidated)
            {
                WriteError(context, clientContext.Error ?? "invalid_client", clientContext.ErrorDescription);
                return;
            }

            BaseValidatingContext grantContext;
            switch (form["grant_type"])
            {
                case "password":
                    grantContext = new OAuthGrantResourceOwnerCredentialsContext(context, options, clientContext.ClientId, form["username"], form["password"]);
                    options.Provider.GrantResourceOwnerCredentials((OAuthGrantResourceOwnerCredentialsContext)grantContext).Wait();
                    break;
                case "refresh_token":
                    var receiveContext = new AuthenticationTokenReceiveContext(RefreshTokenFormat, form["refresh_token"] ?? string.Empty);
                    options.RefreshTokenProvider?.Receive(receiveContext);
                    if (receiveContext.Ticket == null || !(receiveContext.Ticket.Properties.ExpiresUtc > DateTimeOffset.UtcNow))
                    {
                        WriteError(context, "invalid_grant", null);
                        return;
                    }
                    grantContext = new OAuthGrantRefreshTokenContext(context, options, receiveContext.Ticket, clientContext.ClientId);
                    options.Provider.GrantRefreshToken((OAuthGrantRefreshTokenContext)grantContext).Wait();
                    break;
                default:
                    WriteError(context, "unsupported_grant_type", null);
                    return;
            }
            if (!grantContext.IsValidated || grantContext.Ticket == null)
            {
                WriteError(context, grantContext.Error ?? "invalid_grant", grantContext.ErrorDescription);
                return;
            }

            var ticket = grantContext.Ticket;
            var issued = DateTimeOffset.UtcNow;
            ticket.Properties.IssuedUtc = issued;
            ticket.Properties.ExpiresUtc = issued.Add(options.AccessTokenExpireTimeSpan);
            var endpointContext = new OAuthTokenEndpointContext(ticket);
            options.Provider.TokenEndpoint(endpointContext).Wait();

            var body = new Dictionary<string, object>
            {
                { "access_token", AccessTokenFormat.Protect(ticket) },
                { "token_type", "bearer" },
                { "expires_in", (long)(ticket.Properties.ExpiresUtc.Value - DateTimeOffset.UtcNow).TotalSeconds }
            };
            if (options.RefreshTokenProvider != null)
            {
                var createContext = new AuthenticationTokenCreateContext(RefreshTokenFormat, ticket);
                options.RefreshTokenProvider.Create(createContext);
                if (createContext.Token != null)
                {
                    body.Add("refresh_token", createContext.Token);
                }
            }
            foreach (var parameter in endpointContext.AdditionalResponseParameters)
            {
                body[parameter.Key] = parameter.Value;
            }
            WriteJson(context, 200, body);
        }

        static void WriteError(IOwinContext context, string error, string description)
        {
            var body = new Dictionary<string, object> { { "error", error } };
            if (description != null)
            {
                body.Add("error_description", description);
            }
            WriteJson(context, 400, body);
        }

        static void WriteJson(IOwinContext context, int statusCode, object body)
        {
            var response = context.HttpContext.Response;
            foreach (var header in context.Response.Headers)
            {
                response.AppendHeader(header.Key, string.Join(",", header.Value));
            }
            response.StatusCode = statusCode;
            response.ContentType = "application/json";
            response.Cache.SetCacheability(HttpCacheability.NoCache);
            response.Write(JsonConvert.SerializeObject(body));
        }
    }
}
