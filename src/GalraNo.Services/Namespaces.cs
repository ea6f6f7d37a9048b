namespace GalraNo.Services
{
}

namespace GalraNo.Services.product
{
}

namespace GalraNo.Services.ResourcesManagement.TagsManagement
{
}

namespace GalraNo.Services.CMS.ContentManagement.Page
{
}
