/*
 * One error-list entry, serialized with lower-case JSON names; the optional field, resource and
 * code are omitted from the JSON when null.
 */
using System.Text.Json.Serialization;

namespace Dalnonix.Cms.Service.V1.Problems;

public readonly record struct ErrorDetail
{
    [JsonPropertyName("detail")] public required string Detail { get; init; }

    [JsonPropertyName("field")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Field { get; init; }

    [JsonPropertyName("resource")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Resource { get; init; }

    [JsonPropertyName("code")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Code { get; init; }

    /// <summary>
    /// For example, prefix "body" turns Field "name" into "body.name"; a null Field stays null.
    /// </summary>
    public ErrorDetail WithPrefix(string prefix) =>
        new()
        {
            Detail = Detail,
            Field = Field == null ? null : prefix + "." + Field,
            Resource = Resource,
            Code = Code
        };
}
