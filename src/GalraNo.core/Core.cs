/*
 * Empty interfaces, each with one empty class implementing it, spread over three namespaces. None
 * declares a member, so they only give names to types.
 */
namespace GalraNo.core
{
    public interface IWebHelper
    {
    }

    public class WebHelper : IWebHelper
    {
    }
}

namespace GalraNo.core.Caching
{
    public interface ICacheManager
    {
    }

    public class MemoryCacheManager : ICacheManager
    {
    }
}

namespace GalraNo.core.Events
{
    public interface ISubscriptionService
    {
    }

    public class SubscriptionService : ISubscriptionService
    {
    }

    public interface IEventPublisher
    {
    }

    public class EventPublisher : IEventPublisher
    {
    }
}
