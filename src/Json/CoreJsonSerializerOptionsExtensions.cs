/*
 * Sets up System.Text.Json options for the API's models. Reading is strict: duplicate, unknown,
 * quoted-number and wrongly null values are rejected. Names are camelCase and read
 * case-insensitively, enums are camelCase strings or integers, and a converter handles paged
 * lists. Two contract modifiers then decide per property whether empty values are written, using
 * the property's own JsonIgnore attribute or else the options' default condition.
 */
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Dalnonix.Cms.Extensions;
using Dalnonix.Cms.Json;
using Dalnonix.Cms.Service.V1.Models;

namespace Dalnonix.Cms.Service.V1.Json;

static class CoreJsonSerializerOptionsExtensions
{
	public static void ConfigureForCoreModels(this JsonSerializerOptions options)
	{
		// The modifiers run when a type's contract is first resolved, after every setting below is
		// in place, so they see DefaultIgnoreCondition as WhenWritingNull.
		options.TypeInfoResolver = new DefaultJsonTypeInfoResolver
		{
			Modifiers = { DoNotWriteNonNullableEmptyString, DoNotWriteNonNullableEmptyLists }
		};

		options.DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull;
		options.AllowDuplicateProperties = false;
		options.UnmappedMemberHandling = JsonUnmappedMemberHandling.Disallow;
		options.PropertyNamingPolicy = JsonNamingPolicy.CamelCase;
		options.PropertyNameCaseInsensitive = true;
		options.RespectNullableAnnotations = true;
		options.RespectRequiredConstructorParameters = true;
		options.NumberHandling = JsonNumberHandling.Strict;
		options.Converters.TryAdd(new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, allowIntegerValues: true));
		options.Converters.TryAdd(new PagedEnumerableConverterFactory());
	}

	/// <summary>
	/// With the default condition set here, a non-nullable string property without its own
	/// JsonIgnore is left out when empty as well as when null. For example, Title = "" is omitted
	/// unless Title is declared string?, in which case the plain null rule applies and "" is
	/// written.
	/// </summary>
	static void DoNotWriteNonNullableEmptyString(JsonTypeInfo typeInfo)
	{
		var defaultCondition = typeInfo.Options.DefaultIgnoreCondition;

		foreach (var propertyInfo in typeInfo.Properties)
		{
			if (propertyInfo.PropertyType != typeof(string) || propertyInfo.IsGetNullable) continue;

			var propertyIgnoreAttribute = propertyInfo.AttributeProvider?.GetCustomAttributes(typeof(JsonIgnoreAttribute), true).OfType<JsonIgnoreAttribute>().FirstOrDefault();

			if (propertyIgnoreAttribute is { Condition: var condition } && condition.WhenWritingNullOrDefault()
				|| propertyIgnoreAttribute is null && defaultCondition.WhenWritingNullOrDefault())
			{
				propertyInfo.ShouldSerialize = (_, value) => !string.IsNullOrEmpty(value as string);
			}
		}
	}

	/// <summary>
	/// Unlike strings, lists are left out when empty only under WhenWritingDefault. With the
	/// WhenWritingNull default set here, an empty non-nullable list is still written as [] unless
	/// its property carries JsonIgnore(Condition = WhenWritingDefault).
	/// </summary>
	static void DoNotWriteNonNullableEmptyLists(JsonTypeInfo typeInfo)
	{
		var defaultCondition = typeInfo.Options.DefaultIgnoreCondition;

		foreach (var propertyInfo in typeInfo.Properties)
		{
			if (propertyInfo.IsGetNullable || propertyInfo.PropertyType == typeof(string) || !propertyInfo.PropertyType.IsAssignableTo(typeof(System.Collections.IEnumerable))) continue;

			var propertyIgnoreAttribute = propertyInfo.AttributeProvider?.GetCustomAttributes(typeof(JsonIgnoreAttribute), true).OfType<JsonIgnoreAttribute>().FirstOrDefault();

			if (propertyIgnoreAttribute is { Condition: JsonIgnoreCondition.WhenWritingDefault }
				|| propertyIgnoreAttribute is null && defaultCondition == JsonIgnoreCondition.WhenWritingDefault)
			{
				propertyInfo.ShouldSerialize = (_, value) => value is System.Collections.IEnumerable enumerable && enumerable.Any();
			}
		}
	}
}

static class JsonIgnoreConditionExtensions
{
	public static bool WhenWritingNullOrDefault(this JsonIgnoreCondition condition)
		=> condition is JsonIgnoreCondition.WhenWritingNull or JsonIgnoreCondition.WhenWritingDefault;
}
