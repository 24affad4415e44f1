/*
 * Application model provider that passes each controller through its listed conventions, which by
 * default hold only the experimental route convention.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.Infrastructure;
namespace Dalnonix.Cms.Service.V1.FeatureManagement;
internal sealed class ApiApplicationModelProvider : IApplicationModelProvider
{
    public List<IControllerModelConvention> ControllerModelConventions { get; } = [new ExperimentalRouteConvention()];

    /// <summary>
    /// Providers run this step in ascending Order, so controllers added by lower-ordered providers
    /// are already present.
    /// </summary>
    public void OnProvidersExecuting(ApplicationModelProviderContext context)
    {
        foreach (var controller in context.Result.Controllers)
        {
            // The experimental route convention calls Single on controller selectors, so more than
            // one controller-level route is rejected up front.
            if (controller.Selectors.Count > 1)
            {
                throw new System.NotSupportedException("Does not support multiple routes at the controller level (yet).");
            }

            foreach (var convention in ControllerModelConventions)
            {
                convention.Apply(controller);
            }
        }
    }

    public void OnProvidersExecuted(ApplicationModelProviderContext context)
    {
    }

    public int Order { get; } = -200;
}
