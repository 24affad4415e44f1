/*
 * Try-style contract over a ProblemDetailsContext, where the bool reports whether mapping took
 * place.
 */
namespace Dalnonix.Cms.Service.V1.Problems;

internal interface IExceptionMapper
{
    bool TryMapException(ProblemDetailsContext context);
}
