/*
 * Serves content items under /_cms/v1/content; the base class holds the routes, filters and the
 * admin policy.
 */
using Dalnonix.Cms.Contracts.V1;

namespace Dalnonix.Cms.Service.V1.Controllers;

internal sealed class ContentController(IStandardCrudFacade<ContentItem> facade) : StandardCrudController<ContentItem>(facade)
{
}
