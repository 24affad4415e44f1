/*
 * Middleware that stamps the service version header on every response passing through it.
 */
using Microsoft.AspNetCore.Builder;
namespace Dalnonix.Cms.Service.V1.IsolatedApi;
internal static class ServiceVersionApplicationBuilderExtensions
{
    public static IApplicationBuilder UseServiceVersionHeader(this IApplicationBuilder builder)
    {
        return builder.Use(async (context, next) =>
        {
            // The header is set before next runs, while headers are still writable; TryAdd keeps
            // any existing value.
            _ = context.Response.Headers.TryAdd(ServiceInfo.ServiceVersionHeader, ServiceInfo.CombinedApiVersion);

            await next.Invoke();
        });
    }
}
