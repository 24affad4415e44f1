/*
 * Lists the paths of the properties a patch changed. Empty is a shared result with no paths.
 */
using System.Collections.Immutable;

namespace Dalnonix.Cms.Service.V1.ModelBinding;

/// <summary>
/// The result of <see cref="JsonPatchModel{TModel}.ApplyTo(ref TModel)"/>.
/// </summary>
/// <param name="PatchedPaths">The paths of all changed properties.</param>
internal sealed record JsonPatchResult(IReadOnlySet<string> PatchedPaths)
{
    internal static JsonPatchResult Empty { get; } = new(ImmutableHashSet<string>.Empty);
}
