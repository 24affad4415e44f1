/*
 * Small System.Text.Json helpers for converters: adding a converter once per converter type, and
 * reading a property name or an array of items with a given item converter.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dalnonix.Cms.Json;

internal static class JsonConverterCollectionExtensions
{
    public static bool TryAdd(this IList<JsonConverter> converters, JsonConverter converter)
    {
        if (converters.Any(c => c.GetType() == converter.GetType()))
            return false;

        converters.Add(converter);
        return true;
    }
}

internal static class Utf8JsonReaderExtensions
{
    /// <summary>
    /// Gives the name of the property the reader is on and moves the reader onto its value.
    /// </summary>
    public static string GetPropertyName(ref this Utf8JsonReader reader)
    {
        if (reader.TokenType != JsonTokenType.PropertyName)
            throw new JsonException($"Expected a property name but found {reader.TokenType}.");

        var name = reader.GetString()!;
        reader.Read();
        return name;
    }

    /// <summary>
    /// Reads the array the reader is on, item by item with the given converter, leaving the reader
    /// on the array's end.
    /// </summary>
    public static List<T> GetArray<T>(ref this Utf8JsonReader reader, JsonSerializerOptions options, JsonConverter<T> itemConverter)
    {
        if (reader.TokenType != JsonTokenType.StartArray)
            throw new JsonException($"Expected an array but found {reader.TokenType}.");

        var items = new List<T>();
        while (reader.Read() && reader.TokenType != JsonTokenType.EndArray)
        {
            items.Add(reader.TokenType == JsonTokenType.Null && !itemConverter.HandleNull
                ? default!
                : itemConverter.Read(ref reader, typeof(T), options)!);
        }

        return items;
    }
}
