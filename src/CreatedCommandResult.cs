/*
 * 201 Created result for a named action on the current controller that also writes the
 * preference-applied header when the response is formatted.
 */
using Microsoft.AspNetCore.Mvc;
using Dalnonix.Cms.Contracts.V1;

namespace Dalnonix.Cms.Service.V1;
/// <summary>
///Represents a 201 Created HTTP response result for the CMS service, including the preference that was applied.
/// </summary>
/// <remarks>
/// This class results in a Location header set to the resource. For a 200 OK response with a Content-Location header use <see cref="SuccessCommandResult"/> instead.
/// </remarks>
internal class CreatedCommandResult(string actionName, object? routeValues, object? value) : CreatedAtActionResult(actionName, controllerName: null, routeValues, value)
{
    public ResponsePreference? PreferenceApplied { get; set; }

    public override void OnFormatting(ActionContext context)
    {
        // The base call sets the Location header from the action and route values before the
        // preference header is appended.
        base.OnFormatting(context);

        // Preference Applied Response Header
        context.HttpContext.Response.Headers.AppendPreferenceApplied(PreferenceApplied);
    }
}
