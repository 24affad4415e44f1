/*
 * Serves files embedded in a given assembly under the /docs request path, but only when OpenAPI
 * documentation is enabled for the service.
 */
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;
using Dalnonix.Cms.Service.V1.FeatureManagement;
using Dalnonix.Cms.Service.V1.IsolatedApi;
namespace Dalnonix.Cms.Service.V1.Documentation;
internal static class DocsApplicationBuilderExtensions
{
    public static IApplicationBuilder UseOpenApiDocumentation(this IApplicationBuilder app,
        Assembly assembly,
        string baseNamespace)
    {
        // Both lookups throw if the service is not registered in the application's container.
        var svcOptions = app.ApplicationServices.GetRequiredService<HostApplicationOptions<CmsServiceOptions>>();
        var environment = app.ApplicationServices.GetRequiredService<Microsoft.AspNetCore.Hosting.IWebHostEnvironment>();

        // An explicit setting wins. When EnableOpenApiDocumentation is null, the environment
        // decides, so files are served in Development and not in Production.
        if (svcOptions.Value.EnableOpenApiDocumentation ?? environment.IsDevelopment())
        {
            // Resources are resolved relative to baseNamespace, so names under it map to paths
            // beneath /docs.
            var fileProvider = new EmbeddedFileProvider(assembly, baseNamespace);
            _ = app.UseStaticFiles(new StaticFileOptions
            {
                FileProvider = fileProvider,
                RequestPath = "/docs"
            });
        }

        return app;
    }
}
