/*
 * Declares interfaces and classes with no members across several namespaces, and each class
 * implements the interface beside it. None of the types has behavior, and no calls can be made
 * through these interfaces, so code that receives one can only hold it or pass it on. Each pair
 * can still be named as a type wherever a class or interface is expected.
 */
namespace GalraNo.Services.CMS
{
    public interface ISiteService
    {
    }

    public class SiteService : ISiteService
    {
    }
}

namespace GalraNo.Services.Configuration
{
    public interface IMediaConfigService
    {
    }

    public class MediaConfigService : IMediaConfigService
    {
    }
}

namespace GalraNo.Services.Logging
{
    public interface ILogger
    {
    }

    public class DefaultLogger : ILogger
    {
    }
}

namespace GalraNo.Services.ProfileManagement
{
    public interface IProfileService
    {
    }

    public class ProfileService : IProfileService
    {
    }
}

namespace GalraNo.Services.UGM
{
    public interface IAppChangeLogService
    {
    }

    public class AppChangeLogService : IAppChangeLogService
    {
    }

    public interface IConnectQuestionService
    {
    }

    public class ConnectQuestionService : IConnectQuestionService
    {
    }

    public interface IExhibitorService
    {
    }

    public class ExhibitorService : IExhibitorService
    {
    }

    public interface ICompanyService
    {
    }

    public class CompanyService : ICompanyService
    {
    }
}
