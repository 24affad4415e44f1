using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
namespace Dalnonix.Cms.Service.V1.FeatureManagement;
/// <summary>
/// Route Convention for Experimental Controllers and Actions.
/// </summary>
/// <remarks>This way I didn't need to define <c>[Route("experimental/api/...")]</c> on every controller manually.
/// Any controller or action marked with <see cref="ExperimentalApiAttribute"/> will be prefixed with "/experimental".
/// <para>Route for a normal controllers yields: <c>{prefix}/hello-world</c>.
/// Route for an experimental controller yields: <c>{prefix}/experimental/api/hello-world</c>.</para>
/// So that confusion about experimental would be minimized.
/// </remarks>
internal sealed class ExperimentalRouteConvention : IControllerModelConvention
{
    private readonly AttributeRouteModel _baseRouteModel = new(new RouteAttribute(new PathString(ServiceInfo.ExperimentalSegment).ToUriComponent()));

    public void Apply(ControllerModel controller)
    {
        if (IsExperimentalController(controller))
        {
            PrependExperimentalSegmentToControllerRoute(controller);
        }
        else if (controller.Actions.Any(IsExperimentalAction))
        {
            ApplyCombinedRouteToEachAction(controller);
        }
    }

    private static bool IsExperimentalController(ControllerModel controller)
        => controller.Attributes.OfType<ExperimentalApiAttribute>().Any();

    private static bool IsExperimentalAction(ActionModel action)
        => action.Attributes.OfType<ExperimentalApiAttribute>().Any();

    private void PrependExperimentalSegmentToControllerRoute(ControllerModel controller)
    {
        // Begining of route is now: /experimental/

        foreach (var selector in controller.Selectors)
        {
            selector.AttributeRouteModel = AttributeRouteModel.CombineAttributeRouteModel(_baseRouteModel, selector.AttributeRouteModel);
        }
    }

    private void ApplyCombinedRouteToEachAction(ControllerModel controller)
    {
        var singleRoute = controller.Selectors.Single();

        foreach (var action in controller.Actions)
        {
            foreach (var selector in action.Selectors)
            {
                var fullRouteModel = AttributeRouteModel.CombineAttributeRouteModel(singleRoute.AttributeRouteModel, selector.AttributeRouteModel);
                selector.AttributeRouteModel = IsExperimentalAction(action)
                    ? AttributeRouteModel.CombineAttributeRouteModel(_baseRouteModel, fullRouteModel) // Intended to actions that override base-route.
                    : fullRouteModel;
            }
        }
        singleRoute.AttributeRouteModel = null;
    }
}
