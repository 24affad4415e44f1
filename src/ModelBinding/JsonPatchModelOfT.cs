/*
 * Applies a JSON merge patch, held as raw text, to a model. It serializes the model, merges the
 * patch into that JSON and deserializes the result back into the caller's variable. The input
 * formatter, placed first by the configurer, only stores the body and the MVC serializer options
 * on the patch model, so all parsing happens in ApplyTo. Errors caused by the JSON become
 * InvalidModelException with per-field details, and other failures become
 * InvalidOperationException. The result also lists every property path the patch named.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using Microsoft.Net.Http.Headers;
using Dalnonix.Cms.Service.V1.Problems;

namespace Dalnonix.Cms.Service.V1.ModelBinding;

internal sealed class JsonPatchModel<TModel> : JsonPatchModel where TModel : class
{
    public JsonPatchResult ApplyTo(ref TModel target)
    {
        return ApplyTo<TModel>(ref target);
    }

    /// <summary>
    /// The target is replaced through ref only after a successful merge, so any exception leaves it
    /// unchanged. A null or empty Patch returns JsonPatchResult.Empty without serializing anything.
    /// </summary>
    public JsonPatchResult ApplyTo<TTargetModel>(ref TTargetModel target) where TTargetModel : class
    {
        ArgumentNullException.ThrowIfNull(target);
        if (string.IsNullOrEmpty(Patch))
            return JsonPatchResult.Empty;

        string serializedTarget;
        string mergedJson;
        IReadOnlySet<string> patchedPaths;

        try
        {
            // The same SerializerOptions are used in both directions, so names in the patch line
            // up with the names the target serializes to. An InvalidOperationException passes
            // through as is, and other errors are wrapped.
            serializedTarget = JsonSerializer.Serialize(target, SerializerOptions);
        }
        catch (Exception ex) when (ex is not InvalidOperationException)
        {
            throw new InvalidOperationException($"The target {typeof(TTargetModel)} is not serializable.", ex);
        }

        // A JsonException here comes from a malformed patch or a root kind mismatch and becomes an
        // InvalidModelException. A target root that is neither an object nor an array throws
        // InvalidOperationException, which passes through.
        try
        {
            (mergedJson, patchedPaths) = MergeJson(serializedTarget, Patch);
        }
        catch (JsonException ex)
        {
            throw WrapJsonException(ex);
        }
        catch (Exception ex) when (ex is not InvalidOperationException)
        {
            throw new InvalidOperationException("Applying the patch on the target failed.", ex);
        }

        if (string.IsNullOrEmpty(mergedJson))
            return JsonPatchResult.Empty;

        try
        {
            // Deserializing can still fail when a merged value does not fit the model, such as a
            // string where a number is expected. That JsonException carries the path and is
            // wrapped the same way.
            target = JsonSerializer.Deserialize<TTargetModel>(mergedJson, SerializerOptions)!;
        }
        catch (JsonException ex)
        {
            throw WrapJsonException(ex);
        }
        catch (Exception ex) when (ex is not InvalidModelException)
        {
            throw new InvalidOperationException("Applying the patch to the target failed.", ex);
        }

        return new JsonPatchResult(patchedPaths);
    }

    private static (string Json, IReadOnlySet<string> PatchedPaths) MergeJson(string target, string patch)
    {
        ArrayBufferWriter<byte> buffer = new();
        using JsonDocument targetDocument = JsonDocument.Parse(target);
        using JsonDocument patchDocument = JsonDocument.Parse(patch);
        using Utf8JsonWriter writer = new(buffer);

        JsonValueKind targetKind = targetDocument.RootElement.ValueKind;
        if (targetKind is not (JsonValueKind.Object or JsonValueKind.Array))
            throw new InvalidOperationException($"The target JSON did not start with an Object or Array. Instead it started with {targetKind}.");

        // The roots must share a kind. Objects are merged, and arrays are replaced by the patch
        // array. Anything else throws: an object target with a [1] patch throws a JsonException
        // naming Object and Array.
        if (TargetMatchesPatchValueKind(targetDocument.RootElement, patchDocument.RootElement, JsonValueKind.Object))
        {
            PatchObject(writer, targetDocument.RootElement, patchDocument.RootElement);
        }
        else if (TargetMatchesPatchValueKind(targetDocument.RootElement, patchDocument.RootElement, JsonValueKind.Array))
        {
            ReplaceArray(writer, patchDocument.RootElement);
        }
        else
        {
            throw new JsonException($"The patch target JSON did not start with an {targetDocument.RootElement.ValueKind}. Instead it started with {patchDocument.RootElement.ValueKind}.");
        }

        writer.Flush();
        // Paths come from the patch, not from the merged output, so they list what was sent even
        // where a value did not change.
        return (Encoding.UTF8.GetString(buffer.WrittenSpan), GetPatchedPaths(patchDocument));
    }

    private static void PatchObject(Utf8JsonWriter writer, JsonElement target, JsonElement patch)
    {
        writer.WriteStartObject();

        // Walking the target first keeps its property order and names. A patch key "Title" over a
        // target "title" is written as "title" with the patch value.
        foreach (JsonProperty property in target.EnumerateObject())
        {
            if (TryGetProperty(patch, property.Name, out JsonElement patchValue))
            {
                // A null in the patch deletes the property by leaving it out of the output.
                if (patchValue.ValueKind == JsonValueKind.Null)
                    continue;

                JsonElement targetValue = property.Value;
                writer.WritePropertyName(property.Name);

                // Nested objects are merged recursively only when the patch object has properties.
                // Arrays are replaced whole, and any other pair, including a change of kind, takes
                // the patch value.
                if (TargetMatchesPatchValueKind(targetValue, patchValue, JsonValueKind.Object) && patchValue.EnumerateObject().Any())
                    PatchObject(writer, targetValue, patchValue);
                else if (TargetMatchesPatchValueKind(targetValue, patchValue, JsonValueKind.Array))
                    ReplaceArray(writer, patchValue);
                else
                    patchValue.WriteTo(writer);
            }
            else
            {
                property.WriteTo(writer);
            }
        }

        // Patch properties missing from the target are appended after the target's own. Nulls are
        // skipped because there is nothing to delete.
        foreach (JsonProperty property in patch.EnumerateObject())
        {
            if (TryGetProperty(target, property.Name, out _))
                continue;

            if (property.Value.ValueKind is not (JsonValueKind.Undefined or JsonValueKind.Null))
                property.WriteTo(writer);
        }

        writer.WriteEndObject();
    }

    private static void ReplaceArray(Utf8JsonWriter writer, JsonElement patch)
    {
        writer.WriteStartArray();
        foreach (JsonElement item in patch.EnumerateArray())
            item.WriteTo(writer);
        writer.WriteEndArray();
    }

    /// <summary>
    /// Matching is case-insensitive and the last duplicate wins, so a patch {"a":1,"A":2} applies
    /// 2. A default JsonProperty has an Undefined value, which is how "not found" is told apart
    /// from a match.
    /// </summary>
    private static bool TryGetProperty(JsonElement element, string propertyName, out JsonElement value)
    {
        value = default;
        JsonProperty property = element.EnumerateObject()
            .LastOrDefault(x => x.Name.Equals(propertyName, StringComparison.OrdinalIgnoreCase));

        if (property.Value.ValueKind != JsonValueKind.Undefined)
        {
            value = property.Value;
            return true;
        }

        return false;
    }

    private static bool TargetMatchesPatchValueKind(JsonElement target, JsonElement patch, JsonValueKind kind)
    {
        return target.ValueKind == kind && patch.ValueKind == kind;
    }

    private static InvalidModelException WrapJsonException(JsonException ex)
    {
        string path = ex.Path ?? "$";

        // This message prefix matches the message System.Text.Json gives when a null token is read
        // as a non-nullable value. It is turned into a clearer detail, such as "'$.count' is not
        // nullable." A missing path is reported as the root, $.
        if (ex.InnerException is InvalidOperationException
            && ex.InnerException.Message.StartsWith("Cannot get the value of a token type 'Null' as a", StringComparison.OrdinalIgnoreCase))
        {
            return new InvalidModelException("The patch is not formatted correctly.", ex)
            {
                Errors = [new ErrorDetail { Field = path, Detail = $"'{path}' is not nullable." }]
            };
        }

        return new InvalidModelException("The patch is not formatted correctly.", ex)
        {
            Errors = [new ErrorDetail { Field = path, Detail = ex.Message }]
        };
    }

    private static IReadOnlySet<string> GetPatchedPaths(JsonDocument patchDocument)
    {
        // An array patch replaces the whole target and reports no paths.
        if (patchDocument.RootElement.ValueKind != JsonValueKind.Object)
            return ImmutableHashSet<string>.Empty;

        HashSet<string> paths = new(StringComparer.OrdinalIgnoreCase);
        CollectPaths(patchDocument.RootElement, null, paths);
        return paths;
    }

    /// <summary>
    /// Every level is recorded with dot-joined names, so {"a":{"b":1,"c":null}} gives a, a.b and
    /// a.c. Arrays are not entered. The set is case-insensitive, like the property matching in the
    /// merge.
    /// </summary>
    private static void CollectPaths(JsonElement element, string? prefix, HashSet<string> paths)
    {
        foreach (JsonProperty property in element.EnumerateObject())
        {
            string path = prefix == null ? property.Name : prefix + "." + property.Name;
            paths.Add(path);

            if (property.Value.ValueKind == JsonValueKind.Object)
                CollectPaths(property.Value, path, paths);
        }
    }
}

internal sealed class JsonPatchModelConfigurer : IPostConfigureOptions<MvcOptions>
{
    private readonly JsonOptions _jsonOptions;

    public JsonPatchModelConfigurer(IOptions<JsonOptions> jsonOptions)
    {
        _jsonOptions = jsonOptions.Value;
    }

    public void PostConfigure(string? name, MvcOptions options)
    {
        // Index 0 makes this formatter run before MVC's own JSON formatter. It reuses the MVC JSON
        // serializer options, so patches round-trip with the API's usual naming.
        options.InputFormatters.Insert(0, new JsonPatchModelInputFormatter(_jsonOptions.JsonSerializerOptions));
    }
}

internal sealed class JsonPatchModelInputFormatter : TextInputFormatter
{
    private static readonly MediaType ApplicationMergePatchJsonMediaType = new(JsonPatchModel.ContentType);

    private readonly JsonSerializerOptions _serializerOptions;

    public JsonPatchModelInputFormatter(JsonSerializerOptions serializerOptions)
    {
        _serializerOptions = serializerOptions;
        SupportedEncodings.Add(UTF8EncodingWithoutBOM);
        SupportedEncodings.Add(UTF16EncodingLittleEndian);
        SupportedMediaTypes.Clear();
        SupportedMediaTypes.Add(MediaTypeHeaderValue.Parse(JsonPatchModel.ContentType));
    }

    /// <summary>
    /// Every JsonPatchModel parameter is claimed here. A missing or different content type throws
    /// instead of returning false, so no later formatter reads the body. Media type parameters
    /// still pass, as in application/merge-patch+json; charset=utf-8.
    /// </summary>
    public override bool CanRead(InputFormatterContext context)
    {
        if (!CanReadType(context.ModelType))
            return false;

        StringValues contentType = context.HttpContext.Request.Headers.ContentType;
        if (StringValues.IsNullOrEmpty(contentType))
            throw new UnsupportedContentTypeException("Merge patch endpoints only support the application/merge-patch+json content type.");

        if (new MediaType(contentType.ToString()).IsSubsetOf(ApplicationMergePatchJsonMediaType))
            return true;

        throw new UnsupportedContentTypeException("Merge patch endpoints only support the application/merge-patch+json content type.");
    }

    public override async Task<InputFormatterResult> ReadRequestBodyAsync(InputFormatterContext context, Encoding encoding)
    {
        try
        {
            // The model type needs a public parameterless constructor. The body is kept as text
            // and parsed only in ApplyTo, so malformed JSON shows up there.
            object? model = Activator.CreateInstance(context.ModelType);
            if (model is JsonPatchModel patchModel)
            {
                using TextReader reader = context.ReaderFactory(context.HttpContext.Request.Body, encoding);
                string patch = await reader.ReadToEndAsync();
                // An empty body gives NoValue unless empty input is allowed. In that case the
                // model gets an empty Patch, and ApplyTo returns Empty.
                if (string.IsNullOrEmpty(patch) && !context.TreatEmptyInputAsDefaultValue)
                    return InputFormatterResult.NoValue();

                patchModel.Patch = patch;
                patchModel.SerializerOptions = _serializerOptions;
                return InputFormatterResult.Success(model);
            }

            return InputFormatterResult.Failure();
        }
        catch (Exception ex)
        {
            // Any failure, including a constructor that throws or a body that cannot be read, is
            // recorded as a model error on this parameter instead of being thrown.
            context.ModelState.TryAddModelError(context.ModelName, ex.Message);
            return InputFormatterResult.Failure();
        }
    }

    protected override bool CanReadType(Type type)
    {
        return typeof(JsonPatchModel).IsAssignableFrom(type);
    }
}
