/*
 * Reads the cms-accept-resource header into an AcceptResource. A missing or empty header yields
 * AcceptResource.Default, and recognized values yield the parsed result. Any unknown value adds a
 * model error naming all such values and fails the binding.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Dalnonix.Cms.Service.V1.ModelBinding;

internal sealed class AcceptResourceModelBinder : IModelBinder
{
    public Task BindModelAsync(ModelBindingContext bindingContext)
    {
        // The work is synchronous, so a completed task is returned.
        BindModel(bindingContext);

        return Task.CompletedTask;
    }

    public void BindModel(ModelBindingContext bindingContext)
    {
        // Splits on commas and also across repeated header lines, so "a, b" and two separate
        // headers both give two values.
        var values = bindingContext.HttpContext.Request.Headers.GetCommaSeparatedValues(ServiceInfo.AcceptResourceHeader);

        if (values.Length == 0)
        {
            bindingContext.Result = ModelBindingResult.Success(AcceptResource.Default);
            return;
        }

        if (AcceptResourceExtensions.TryParse(values, out var acceptResource, out var unknownValues))
        {
            bindingContext.Result = ModelBindingResult.Success(acceptResource);
        }
        else
        {
            // For example, unknown values x and y give: Invalid cms-accept-resource header
            // value(s): 'x', 'y'.
            bindingContext.ModelState.TryAddModelError(bindingContext.ModelName, $"Invalid cms-accept-resource header value(s): '{string.Join("', '", unknownValues)}'.");
            bindingContext.Result = ModelBindingResult.Failed();
        }
    }
}
