/*
 * The start: a CMS site calls AddCmsService on its services to load the service. It binds the
 * service options, sets up the isolated API host under the base path with its security, OAuth
 * endpoints, version access check, documentation files and content facade, and returns the
 * builder so further settings chain on it.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Dalnonix.Cms.Contracts.V1;
using Dalnonix.Cms.Service.V1;
using Dalnonix.Cms.Service.V1.Authentication;
using Dalnonix.Cms.Service.V1.Documentation;
using Dalnonix.Cms.Service.V1.FeatureManagement;
using Dalnonix.Cms.Service.V1.IsolatedApi;

namespace Dalnonix.Cms.DependencyInjection;

public static class CmsServiceCollectionExtensions
{
    /// <summary>
    /// Adds the Dalnonix CMS service, answering under /_cms/v1. The site's MVC must be added first.
    /// </summary>
    public static ICmsServiceBuilder AddCmsService(this IServiceCollection services)
    {
        services.AddOptions<CmsServiceOptions>().BindConfiguration(CmsServiceOptions.ConfigSectionPath);

        var apiHostBuilder = services.AddIsolatedApi(ServiceInfo.BasePath)
            .AddApiSecurity()
            .ConfigureApiServices((_, s) => s.AddSingleton<IStandardCrudFacade<ContentItem>, ContentFacade>())
            .ConfigureApiApplication(app => app
                .UseMiddleware<ApiVersionAccessMiddleware>()
                .UseOpenApiDocumentation(typeof(CmsServiceOptions).Assembly, typeof(DocsApplicationBuilderExtensions).Namespace!));

        return new DefaultCmsServiceBuilder(services, apiHostBuilder).AddOauthEndpointsCore();
    }
}
