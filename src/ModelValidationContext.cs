/*
 * Carries an optional operation name, service provider and field prefix into ModelValidator. A
 * default struct leaves MemberPrefix null, which the validator treats as empty.
 */
namespace Dalnonix.Cms.Service.V1;

internal readonly struct ModelValidationContext
{
    public ModelValidationContext(string? operation = default, IServiceProvider? serviceProvider = default, string memberPrefix = "")
    {
        Operation = operation;
        ServiceProvider = serviceProvider;
        MemberPrefix = memberPrefix;
    }

    public string? Operation { get; init; }

    public IServiceProvider? ServiceProvider { get; init; }

    public string MemberPrefix { get; init; }
}
