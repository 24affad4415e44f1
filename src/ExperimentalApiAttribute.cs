/*
 * Tags a class, method or property as experimental under a named feature.
 */
namespace Dalnonix.Cms.Service.V1;

[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Class)]
internal sealed class ExperimentalApiAttribute(string feature) : Attribute
{
    public string Feature { get; init; } = feature;
}
