// Stand-in for Microsoft.Owin.Host.SystemWeb (not served by any registry here): an IHttpModule,
// registered in Web.config, that runs the Startup class named by appSettings "owin:appStartup"
// once and passes every request through the steps Startup added, in their order.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Web;
using System.Web.Compilation;
using Microsoft.Owin;
using Owin;

namespace Microsoft.Owin.Host.SystemWeb
{
    public class OwinHttpModule : IHttpModule, IAppBuilder
    {
        static readonly object StartLock = new object();
        static List<Func<IOwinContext, bool>> _pipeline;

        readonly List<Func<IOwinContext, bool>> _steps = new List<Func<IOwinContext, bool>>();

        public IAppBuilder Use(Func<IOwinContext, bool> middleware)
        {
            _steps.Add(middleware);
            return this;
        }

        public void Init(HttpApplication application)
        {
            lock (StartLock)
            {
                if (_pipeline == null)
                {
                    var startupType = BuildManager.GetType(ConfigurationManager.AppSettings["owin:appStartup"], true);
                    var startup = Activator.CreateInstance(startupType);
                    startupType.GetMethod("Configuration").Invoke(startup, new object[] { this });
                    _pipeline = _steps;
                }
            }
            application.PostResolveRequestCache += (sender, e) =>
            {
                var context = new OwinContext(new HttpContextWrapper(((HttpApplication)sender).Context));
                foreach (var step in _pipeline)
                {
                    if (step(context))
                    {
                        ((HttpApplication)sender).CompleteRequest();
                        return;
                    }
                }
            };
        }

        public void Dispose()
        {
        }
    }
}
