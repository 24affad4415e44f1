/*
 * Base model for merge-patch requests; it holds the raw patch text and the serializer options used
 * to read it.
 */
using System.Text.Json;

namespace Dalnonix.Cms.Service.V1.ModelBinding;

internal abstract class JsonPatchModel
{
    public const string ContentType = "application/merge-patch+json";

    public string Patch { get; set; }

    internal JsonSerializerOptions SerializerOptions { get; set; }
}
