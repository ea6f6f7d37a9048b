// Stand-in for Microsoft.Owin.Security (not served by any registry here): the ticket and its
// properties, the refresh token provider, and the signed format that turns a ticket into a token.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace Microsoft.Owin.Security
{
    /// <summary>
    /// The time setters of this stub read value.Value, so assigning null throws, while in
    /// Microsoft.Owin.Security a null IssuedUtc or ExpiresUtc removes the key from Dictionary. The
    /// getter uses DateTimeOffset.Parse, so text that does not parse throws here, while the library
    /// tries an exact "r" parse and gives null when that fails.
    /// </summary>
    public class AuthenticationProperties
    {
        const string IssuedKey = ".issued";
        const string ExpiresKey = ".expires";

        public AuthenticationProperties(IDictionary<string, string> dictionary)
        {
            Dictionary = dictionary ?? new Dictionary<string, string>(StringComparer.Ordinal);
        }

        public IDictionary<string, string> Dictionary { get; }

        public DateTimeOffset? IssuedUtc
        {
            get { return GetDate(IssuedKey); }
            set { Dictionary[IssuedKey] = value.Value.ToString("r"); }
        }

        public DateTimeOffset? ExpiresUtc
        {
            get { return GetDate(ExpiresKey); }
            set { Dictionary[ExpiresKey] = value.Value.ToString("r"); }
        }

        DateTimeOffset? GetDate(string key)
        {
            string value;
            return Dictionary.TryGetValue(key, out value) ? DateTimeOffset.Parse(value, System.Globalization.CultureInfo.InvariantCulture) : (DateTimeOffset?)null;
        }
    }

    public class AuthenticationTicket
    {
        public AuthenticationTicket(ClaimsIdentity identity, AuthenticationProperties properties)
        {
            Identity = identity;
            Properties = properties;
        }

        public ClaimsIdentity Identity { get; }
        public AuthenticationProperties Properties { get; }
    }

    /// <summary>
    /// Turns a ticket into a URL-safe token signed with HMAC-SHA256, and back. The key is made when
    /// the application starts; each purpose signs with its own key, so an access token is no
    /// refresh token.
    /// </summary>
    public class TicketDataFormat
    {
        /// <summary>
        /// In this stub the key is random and made once per process, so tokens stop verifying when
        /// the application restarts. Microsoft.Owin's TicketDataFormat does not take a purpose
        /// string and signs with nothing of its own; it takes an IDataProtector and leaves
        /// protection to it.
        /// </summary>
        static readonly byte[] ApplicationKey = NewKey();

        readonly byte[] _key;

        public TicketDataFormat(string purpose)
        {
            using (var hmac = new HMACSHA256(ApplicationKey))
            {
                _key = hmac.ComputeHash(Encoding.UTF8.GetBytes(purpose));
            }
        }

        public string Protect(AuthenticationTicket ticket)
        {
            var data = new TicketData
            {
                AuthenticationType = ticket.Identity.AuthenticationType,
                Claims = ticket.Identity.Claims.Select(c => new[] { c.Type, c.Value }).ToList(),
                Properties = new Dictionary<string, string>(ticket.Properties.Dictionary)
            };
            var payload = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(data));
            return Encode(payload) + "." + Encode(Sign(payload));
        }

        public AuthenticationTicket Unprotect(string token)
        {
            try
            {
                var parts = token.Split('.');
                if (parts.Length != 2 || !Sign(Decode(parts[0])).SequenceEqual(Decode(parts[1])))
                {
                    return null;
                }
                var data = JsonConvert.DeserializeObject<TicketData>(Encoding.UTF8.GetString(Decode(parts[0])));
                var identity = new ClaimsIdentity(data.Claims.Select(c => new Claim(c[0], c[1])), data.AuthenticationType);
                return new AuthenticationTicket(identity, new AuthenticationProperties(data.Properties));
            }
            catch (Exception)
            {
                return null;
            }
        }

        byte[] Sign(byte[] payload)
        {
            using (var hmac = new HMACSHA256(_key))
            {
                return hmac.ComputeHash(payload);
            }
        }

        static byte[] NewKey()
        {
            var key = new byte[32];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(key);
            }
            return key;
        }

        static string Encode(byte[] data)
        {
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        static byte[] Decode(string text)
        {
            var base64 = text.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '='));
        }

        class TicketData
        {
            public string AuthenticationType { get; set; }
            public List<string[]> Claims { get; set; }
            public Dictionary<string, string> Properties { get; set; }
        }
    }
}

namespace Microsoft.Owin.Security.Infrastructure
{
    public class AuthenticationTokenProvider
    {
        public Action<AuthenticationTokenCreateContext> OnCreate { get; set; }
        public Action<AuthenticationTokenReceiveContext> OnReceive { get; set; }

        public void Create(AuthenticationTokenCreateContext context)
        {
            OnCreate?.Invoke(context);
        }

        public void Receive(AuthenticationTokenReceiveContext context)
        {
            OnReceive?.Invoke(context);
        }
    }

    public class AuthenticationTokenCreateContext
    {
        readonly TicketDataFormat _format;

        public AuthenticationTokenCreateContext(TicketDataFormat format, AuthenticationTicket ticket)
        {
            _format = format;
            Ticket = ticket;
        }

        public AuthenticationTicket Ticket { get; }
        public string Token { get; private set; }

        public string SerializeTicket()
        {
            return _format.Protect(Ticket);
        }

        public void SetToken(string token)
        {
            Token = token;
        }
    }

    public class AuthenticationTokenReceiveContext
    {
        readonly TicketDataFormat _format;

        public AuthenticationTokenReceiveContext(TicketDataFormat format, string token)
        {
            _format = format;
            Token = token;
        }

        public string Token { get; }
        public AuthenticationTicket Ticket { get; private set; }

        public void DeserializeTicket(string token)
        {
            Ticket = _format.Unprotect(token);
        }
    }
}
