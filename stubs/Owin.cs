// Stand-in for the Owin and Microsoft.Owin libraries (not served by any registry here): the
// app builder, PathString and the per-request context that Startup and the providers call.
using System;
using System.Collections.Generic;
using System.Web;
using Microsoft.Owin;

namespace Owin
{
    public interface IAppBuilder
    {
        /// <summary>Adds a step to the request pipeline; a step returns true when it has finished the request.</summary>
        IAppBuilder Use(Func<IOwinContext, bool> middleware);
    }
}

namespace Microsoft.Owin
{
    public struct PathString
    {
        public PathString(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }

    public interface IOwinContext
    {
        HttpContextBase HttpContext { get; }
        IOwinResponse Response { get; }
        T Get<T>(string key);
        IOwinContext Set<T>(string key, T value);
    }

    public interface IOwinResponse
    {
        IDictionary<string, string[]> Headers { get; }
    }

    public class OwinContext : IOwinContext, IOwinResponse
    {
        readonly IDictionary<string, object> _environment = new Dictionary<string, object>();

        public OwinContext(HttpContextBase httpContext)
        {
            HttpContext = httpContext;
            Headers = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
        }

        public HttpContextBase HttpContext { get; }
        public IOwinResponse Response => this;
        public IDictionary<string, string[]> Headers { get; }

        public T Get<T>(string key)
        {
            object value;
            return _environment.TryGetValue(key, out value) ? (T)value : default(T);
        }

        public IOwinContext Set<T>(string key, T value)
        {
            _environment[key] = value;
            return this;
        }
    }
}
