// Stand-in for Autofac.WebApi2 (not served by any registry here): controller registration and a
// Web API dependency resolver whose scopes carry Autofac's request tag, so InstancePerRequest works.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Http.Controllers;
using System.Web.Http.Dependencies;
using Autofac.Core.Lifetime;
using Autofac.Builder;
using Autofac.Features.Scanning;

namespace Autofac.Integration.WebApi
{
    public static class RegistrationExtensions
    {
        public static IRegistrationBuilder<object, ScanningActivatorData, DynamicRegistrationStyle> RegisterApiControllers(this ContainerBuilder builder, params Assembly[] controllerAssemblies)
        {
            return builder.RegisterAssemblyTypes(controllerAssemblies)
                .Where(t => typeof(IHttpController).IsAssignableFrom(t) && t.Name.EndsWith("Controller", StringComparison.Ordinal))
                .InstancePerRequest();
        }
    }

    public class AutofacWebApiDependencyResolver : IDependencyResolver
    {
        readonly ILifetimeScope _container;

        public AutofacWebApiDependencyResolver(ILifetimeScope container)
        {
            _container = container;
        }

        public object GetService(Type serviceType)
        {
            return _container.ResolveOptional(serviceType);
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            var enumerableType = typeof(IEnumerable<>).MakeGenericType(serviceType);
            return ((IEnumerable<object>)_container.Resolve(enumerableType)).ToList();
        }

        public IDependencyScope BeginScope()
        {
            return new AutofacWebApiDependencyResolver(_container.BeginLifetimeScope(MatchingScopeLifetimeTags.RequestLifetimeScopeTag));
        }

        public void Dispose()
        {
            _container.Dispose();
        }
    }
}
