/*
 * Returns 404 Not Found for every request while the api_v1_enabled feature is off and the process
 * runs in the hosted container, and passes all other requests down the pipeline unchanged.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

using EPiServer.Cms.FeatureManagement;

namespace Dalnonix.Cms.Service.V1.FeatureManagement
{
    /// <summary>
    /// Middleware to enforce API version access based on feature flags.
    /// If the latest API version is disabled, responses with a 404 status code.
    /// API versioning supported through https://learn.microsoft.com/en-us/aspnet/core/fundamentals/routing?view=aspnetcore-9.0#endpoint-routes.
    /// </summary>
    /// <remarks>
    /// Perhaps simpler to block requests to the routes directly, but middleware was more aligned to namespace space of CMS feature.
    /// </remarks>
    internal sealed class ApiVersionAccessMiddleware(RequestDelegate next, IFeatureEvaluator featureEvaluator)
    {
        private readonly RequestDelegate _next = next;
        private readonly IFeatureEvaluator _featureEvaluator = featureEvaluator;
        /// <summary>
        /// This only tests whether the environment variable is set at all. Because the flag is
        /// checked first, the variable is read the first time a request finds the flag off, and
        /// that answer is kept.
        /// </summary>
        private readonly Lazy<bool> _isSaasContainer = new(
            () => Environment.GetEnvironmentVariable("DALNONIX_CMS_SAAS_CONTAINER") != null);

        public async Task Invoke(HttpContext context)
        {
            if (!_featureEvaluator.IsEnabled(Features.ApiV1Enabled) && _isSaasContainer.Value)
            {
                context.Response.StatusCode = StatusCodes.Status404NotFound;
                // Returning without calling _next ends the pipeline here, so no later middleware
                // or endpoint runs.
                return;
            }

            await _next(context);
        }
    }
}
