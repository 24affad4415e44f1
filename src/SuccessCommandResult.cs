/*
 * 200 OK result that, before the body is written, can add an absolute Content-Location header
 * built from an action name and route values, plus a preference-applied header.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;

namespace Dalnonix.Cms.Service.V1;
internal class SuccessCommandResult(object value) : OkObjectResult(value)
{
    public IUrlHelper? UrlHelper { get; set; }

    public ResponsePreference? PreferenceApplied { get; set; }

    public string? ContentLocationActionName { get; init; }
    public RouteValueDictionary? ContentLocationRouteValues { get; init; }


    public override void OnFormatting(ActionContext context)
    {
        base.OnFormatting(context);

        if (ContentLocationActionName is not null)
        {
            var request = context.HttpContext.Request;
            // A preset UrlHelper is used when given; otherwise one is created from the request's
            // IUrlHelperFactory. Passing scheme and host makes the URL absolute, and a null
            // controller falls back to the current route's controller.
            var urlHelper = UrlHelper ?? context.HttpContext.RequestServices.GetRequiredService<IUrlHelperFactory>().GetUrlHelper(context);
            var contentLocation = urlHelper.Action(ContentLocationActionName, controller: null, values: ContentLocationRouteValues, protocol: request.Scheme, host: request.Host.ToUriComponent());
            context.HttpContext.Response.Headers.ContentLocation = contentLocation;
        }

        // Preference Applied Response Header
        context.HttpContext.Response.Headers.AppendPreferenceApplied(PreferenceApplied);
    }
}
