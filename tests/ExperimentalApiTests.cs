/*
 * Checks that the experimental-API middleware lets a request through only while the feature named
 * by the endpoint's ExperimentalApiAttribute is enabled. Send builds a context whose endpoint
 * carries the attribute for "preview", runs the middleware with a next step that sets 204, and
 * returns the final status.
 */
using Dalnonix.Cms.Service.V1;
using Dalnonix.Cms.Service.V1.FeatureManagement;
using EPiServer.Cms.FeatureManagement;
using Microsoft.AspNetCore.Http;

namespace Dalnonix.Cms.Service.Tests;

public class ExperimentalApiTests
{
    /// <summary>
    /// Reports a feature as enabled only when its name is among those given to the constructor.
    /// </summary>
    sealed class Features(params string[] enabled) : IFeatureEvaluator
    {
        public bool IsEnabled(string feature) => enabled.Contains(feature);
    }

    [Fact]
    public async Task ExperimentalEndpointAnswersOnlyWhileItsFeatureIsOn()
    {
        async Task<int> Send(IFeatureEvaluator features)
        {
            var context = new DefaultHttpContext();
            context.SetEndpoint(new Endpoint(null, new EndpointMetadataCollection(new ExperimentalApiAttribute("preview")), "experimental"));
            await new ExperimentalApiMiddleware(ctx => { ctx.Response.StatusCode = StatusCodes.Status204NoContent; return Task.CompletedTask; }).Invoke(context, features);
            return context.Response.StatusCode;
        }

        Assert.Equal(StatusCodes.Status204NoContent, await Send(new Features("preview")));
        // With no features enabled the next step never runs and the answer is 404.
        Assert.Equal(StatusCodes.Status404NotFound, await Send(new Features()));
    }
}
