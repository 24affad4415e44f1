/*
 * Registers the problem-details pipeline: defaults customization, a wrapped invalid-model response
 * factory, a wrapped problem factory, the action-result executor, and the exception handler with
 * its mappers.
 */
using EPiServer.Extensions.Internal;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Dalnonix.Cms.Service.V1.Problems.ExceptionMappers;
using Dalnonix.Cms.Service.V1.Security.Problems;

namespace Dalnonix.Cms.Service.V1.Problems;

internal static class ProblemDetailsServiceCollectionExtensions
{
    internal static IServiceCollection AddApiProblemDetails(
        this IServiceCollection services)
    {
        services.AddProblemDetails(o => o.CustomizeProblemDetails = ProblemDetailsDefaults.Apply);

        services.Configure<ApiBehaviorOptions>(options =>
        {
            // Captured before reassignment so the wrapper can delegate to the previous factory
            // instead of calling itself.
            var defaultFactory = options.InvalidModelStateResponseFactory;

            options.InvalidModelStateResponseFactory = context =>
            {
                // Errors are normalized before the previous factory turns the model state into a
                // response.
                InvalidModelStateErrorProcessor.Process(context.ModelState);

                ProblemDetailsDefaults.ApplyNoCacheHeaders(context.HttpContext.Response);

                return defaultFactory(context);
            };
        });

        // Some ProblemDetails such as for detail of exception does not use the IProblemDetailsService as we want to have more control of the response.
        services.Intercept<ProblemDetailsFactory>((s, inner) =>
        {
            // ApiProblemDetailsFactory is built with the existing factory passed as an extra
            // constructor argument.
            return ActivatorUtilities.CreateInstance<ApiProblemDetailsFactory>(s, inner);
        });

        // TryAdd keeps an executor registered earlier.
        services.TryAddSingleton<IActionResultExecutor<ProblemDetailsActionResult>, ProblemDetailsActionResultExecutor>();

        services.AddExceptionHandler<ProblemDetailsExceptionHandler>();

        // The handler reverses this order, so ValidationExceptionMapper is consulted first and
        // InvalidModelExceptionMapper last.
        services.AddExceptionMapper<InvalidModelExceptionMapper>();
        services.AddExceptionMapper<UnsupportedContentTypeExceptionMapper>();
        services.AddExceptionMapper<NotSupportedExceptionMapper>();
        services.AddExceptionMapper<BadHttpRequestExceptionMapper>();

        services.AddExceptionMapper<ValidationExceptionMapper>();

        return services;
    }

    public static IServiceCollection AddExceptionMapper<THandler>(
        this IServiceCollection services)
        where THandler : class, IExceptionMapper
    {
        // TryAddEnumerable ignores a second registration of the same mapper type.
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IExceptionMapper, THandler>());

        return services;
    }
}
