/*
 * Exception handler that turns an unhandled exception into a problem response: it seeds the detail
 * with the exception message, lets the first matching mapper adjust it, sets status, content type
 * and version header, logs 500s, and writes through the problem-details service.
 */
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Dalnonix.Cms.Service.V1.Problems;

internal sealed class ProblemDetailsExceptionHandler : IExceptionHandler
{
    private readonly IProblemDetailsService _problemDetailsService;
    private readonly ILogger<ProblemDetailsExceptionHandler> _logger;
    private readonly List<IExceptionMapper> _exceptionMappers;

    public ProblemDetailsExceptionHandler(
        IProblemDetailsService problemDetailsService,
        IEnumerable<IExceptionMapper> exceptionMappers,
        ILogger<ProblemDetailsExceptionHandler> logger)
    {
        _problemDetailsService = problemDetailsService;
        _logger = logger;
        // Reversed so the last registered mapper is tried first.
        _exceptionMappers = [.. exceptionMappers.Reverse()];
    }

    public async ValueTask<bool> TryHandleAsync(
        HttpContext httpContext,
        Exception exception,
        CancellationToken cancellationToken)
    {
        var context = new ProblemDetailsContext
        {
            HttpContext = httpContext,
            Exception = exception,
            ProblemDetails =
            {
                Detail = exception.Message
            }
        };

        foreach (var mapper in _exceptionMappers)
        {
            // The first mapper that claims the exception wins; later mappers never see it.
            if (mapper.TryMapException(context)) break;
        }

        httpContext.Response.Headers.TryAdd(ServiceInfo.ServiceVersionHeader, ServiceInfo.CombinedApiVersion);

        // A mapper that leaves Status null yields 500.
        httpContext.Response.StatusCode = context.ProblemDetails.Status ?? StatusCodes.Status500InternalServerError;
        httpContext.Response.ContentType = "application/problem+json; charset=utf-8";

        // Logged only for 500, whether the exception was unmapped or a mapper set 500.
        if (httpContext.Response.StatusCode == StatusCodes.Status500InternalServerError)
        {
            _logger.LogUnmappedException(exception);
        }

        // Returns false when no writer accepts the context, which leaves the exception to later
        // handlers.
        return await _problemDetailsService.TryWriteAsync(context);
    }
}

internal static partial class ProblemDetailsExceptionHandlerLoggerExtensions
{
    [LoggerMessage(
        Level = LogLevel.Error,
        Message = "Exception occurred while processing the API endpoint, returning 500 Internal Server Error")]
    public static partial void LogUnmappedException(
        this ILogger<ProblemDetailsExceptionHandler> logger,
        Exception exception);
}
