/*
 * Typed base for exception mappers: TryMapException type-tests the context's exception and reports
 * whether it took it; subclasses override either MapException overload to edit the response.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Dalnonix.Cms.Service.V1.Problems;

internal abstract class ExceptionMapper<TException> : IExceptionMapper
    where TException : Exception
{
    public bool TryMapException(ProblemDetailsContext context)
    {
        if (context.Exception is TException exception)
        {
            MapException(exception, context);
            return true;
        }

        return false;
    }

    /// <summary>
    /// By default only the problem is forwarded, and the overload below does nothing.
    /// </summary>
    public virtual void MapException(TException exception, ProblemDetailsContext context) =>
        MapException(context.ProblemDetails);

    public virtual void MapException(ProblemDetails problem)
    {
    }
}
