using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
namespace Dalnonix.Cms.Service.V1.FeatureManagement;
/// <summary>
/// This middleware is added as early as possible in the middleware pipeline to intercept all experimental endpoints and return a 404 if they are not enabled.
/// </summary>
/// <remarks>Do not use directly use <see cref="ExperimentalApiApplicationBuilderExtensions"/> instead.</remarks>
internal sealed class ExperimentalApiMiddleware
{
    private RequestDelegate _next;

    public ExperimentalApiMiddleware(RequestDelegate next) => _next = next;

    public async Task Invoke(HttpContext context)
    {
        var ep = context.GetEndpoint();
        if (ep is null)
        {
            await _next(context);
            return;
        }
        // only for endpoints that are marked experimental
        if (ep.Metadata.GetMetadata<ExperimentalApiAttribute>() is null)
        {
            await _next(context);
            return;
        }
        context.Response.StatusCode = StatusCodes.Status404NotFound;
    }
}
