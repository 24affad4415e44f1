/*
 * Serializable outcome of content validation: a validity flag plus field-level errors, both
 * required at construction.
 */
using System.Text.Json.Serialization;

namespace Dalnonix.Cms.Service.V1.Problems;

public sealed record ContentValidationResult
{
    [JsonPropertyName("valid")]
    public required bool Valid { get; init; }

    [JsonPropertyName("errors")]
    public required IReadOnlyList<ErrorDetail> Errors { get; init; }
}
