using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using EPiServer.Cms.FeatureManagement;
namespace Dalnonix.Cms.Service.V1.FeatureManagement;
/// <summary>
/// This middleware is added as early as possible in the middleware pipeline to intercept all experimental endpoints and return a 404 if they are not enabled.
/// </summary>
/// <remarks>Do not use directly use <see cref="ExperimentalApiApplicationBuilderExtensions"/> instead.</remarks>
internal sealed class ExperimentalApiMiddleware
{
    private RequestDelegate _next;

    public ExperimentalApiMiddleware(RequestDelegate next) => _next = next;

    public async Task Invoke(HttpContext context, IFeatureEvaluator featureEvaluator)
    {
        var ep = context.GetEndpoint();
        if (ep is null)
        {
            await _next(context);
            return;
        }
        // only for endpoints that are marked experimental and whose feature is off
        var experimental = ep.Metadata.GetMetadata<ExperimentalApiAttribute>();
        if (experimental is null || featureEvaluator.IsEnabled(experimental.Feature))
        {
            await _next(context);
            return;
        }
        context.Response.StatusCode = StatusCodes.Status404NotFound;
    }
}
