/*
 * A content item: its key, its content type, an optional display name and its property values as
 * raw JSON. LastModified is set by the service when the item is stored.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json;

namespace Dalnonix.Cms.Contracts.V1;

public sealed class ContentItem : IResource
{
    public string Key { get; set; } = "";

    [Required]
    public string? ContentType { get; set; }

    public string? DisplayName { get; set; }

    public Dictionary<string, JsonElement>? Properties { get; set; }

    public DateTimeOffset LastModified { get; set; }
}
