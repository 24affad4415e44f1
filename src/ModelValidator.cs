/*
 * Validates an object graph with DataAnnotations. Each object is first checked with
 * Validator.TryValidateObject, and then its readable, non-indexed, reference-typed properties are
 * walked. Dictionary values and enumerable items are visited one by one. Errors from nested
 * objects are prefixed with the property name, the dictionary key or the item index. A visited
 * set, shared for one top-level call, stops cycles. ValidateModel throws InvalidModelException
 * carrying all errors, while TryValidateModel only reports them.
 */
using System.Collections;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Text.Json;
using Dalnonix.Cms.Service.V1.Problems;

namespace Dalnonix.Cms.Service.V1;

internal sealed class ModelValidator
{
    /// <summary>
    /// Becomes the exception message when more than one error is found. A single error uses its own
    /// detail instead.
    /// </summary>
    internal const string GenericExceptionMessage = "The provided model contained multiple issues.";

    /// <summary>
    /// Types whose values are never descended into. A string is enumerable, so without this entry
    /// each string would be walked character by character.
    /// </summary>
    private static readonly HashSet<Type> DefaultNonRecursiveTypes =
    [
        typeof(string), typeof(Type), typeof(Uri), typeof(JsonElement)
    ];

    public static readonly ModelValidator Default = new();

    private readonly HashSet<Type> _nonRecursiveTypes;

    public ModelValidator()
    {
        // Shares the static default set, which nothing here modifies.
        _nonRecursiveTypes = DefaultNonRecursiveTypes;
    }

    public ModelValidator(IEnumerable<Type> nonRecursiveTypes)
    {
        var set = new HashSet<Type>();

        // Union with the defaults means callers can add types but never remove the default ones.
        // Duplicate types collapse into one entry.
        foreach (var type in DefaultNonRecursiveTypes.Union(nonRecursiveTypes))
        {
            set.Add(type);
        }

        _nonRecursiveTypes = set;
    }

    public void ValidateModel(object model, ModelValidationContext? modelValidationContext = default)
    {
        if (!TryValidateModel(model, out var results, modelValidationContext))
        {
            throw new InvalidModelException(
                results.Count == 1 ? results[0].Detail : GenericExceptionMessage)
            {
                Model = model,
                Errors = results
            };
        }
    }

    public bool TryValidateModel(object model, out List<ErrorDetail> results, ModelValidationContext? modelValidationContext = default)
    {
        results = new();
        // Each top-level call starts with an empty visited set, so objects seen in an earlier call
        // are validated again.
        return TryValidateRecursive(model, results, new(ReferenceEqualityComparer.Instance), modelValidationContext);
    }

    private bool TryValidateRecursive(object model, List<ErrorDetail> results, HashSet<object> visited, ModelValidationContext? modelValidationContext = default)
    {
        // An object reached a second time, through a cycle or a shared reference, counts as valid
        // and adds no errors. Its errors therefore appear only under the first path. The set
        // compares references, so distinct objects that compare equal are each validated.
        if (!visited.Add(model))
        {
            return true;
        }

        // A failure here does not stop the walk, so errors from both this object and its children
        // are collected.
        bool result = TryValidateProperties(model, results, modelValidationContext);

        // Nested objects are validated without the member prefix, which goes in front of their
        // whole path instead.
        string memberPrefix = ToPathPrefix(modelValidationContext?.MemberPrefix);
        var nestedContext = modelValidationContext is { } context ? context with { MemberPrefix = string.Empty } : modelValidationContext;

        foreach (var property in model.GetType()
                     .GetProperties()
                     .Where(static prop => prop.CanRead && prop.GetIndexParameters().Length == 0))
        {
            // Skipping by declared type drops all value-typed properties, including structs and
            // nullable values. A property declared as object that holds a string passes this check
            // but is caught by the runtime-type check below.
            if (_nonRecursiveTypes.Contains(property.PropertyType) || property.PropertyType.IsValueType)
            {
                continue;
            }

            // The name is looked up one class at a time, most derived first. When a property hides
            // a base one, the most derived declaration is returned, where a lookup across the
            // whole hierarchy could be ambiguous.
            object? value = GetPropertyValue(model, property.Name);
            if (value is null || _nonRecursiveTypes.Contains(value.GetType()))
            {
                continue;
            }

            // Dictionaries must be tested before plain enumerables because they are enumerable
            // too. Only values are validated, never keys. For example, property Fields with key
            // "title" yields the prefix "Fields.title".
            if (value is IDictionary dictionary)
            {
                foreach (DictionaryEntry kvp in dictionary)
                {
                    object? item = kvp.Value;
                    if (item is null || _nonRecursiveTypes.Contains(item.GetType()))
                    {
                        continue;
                    }

                    var itemResults = new List<ErrorDetail>();
                    // A separate list per item lets the prefix be applied to that item's errors
                    // only.
                    if (!TryValidateRecursive(item, itemResults, visited, nestedContext))
                    {
                        string prefix = $"{memberPrefix}{property.Name}.{kvp.Key}";
                        results.AddRange(itemResults.Select(v => v.WithPrefix(prefix)));
                        result = false;
                    }
                }

                continue;
            }

            if (value is IEnumerable enumerable)
            {
                // The index counts every position, including null and skipped items, so a prefix
                // such as Items[2] always points at the third element.
                int index = 0;
                foreach (var item in enumerable)
                {
                    if (item is not null && !_nonRecursiveTypes.Contains(item.GetType()))
                    {
                        var itemResults = new List<ErrorDetail>();
                        if (!TryValidateRecursive(item, itemResults, visited, nestedContext))
                        {
                            string prefix = $"{memberPrefix}{property.Name}[{index}]";
                            results.AddRange(itemResults.Select(v => v.WithPrefix(prefix)));
                            result = false;
                        }
                    }

                    index++;
                }

                continue;
            }

            // A plain nested object is prefixed with the property name alone.
            var valueResults = new List<ErrorDetail>();
            if (!TryValidateRecursive(value, valueResults, visited, nestedContext))
            {
                results.AddRange(valueResults.Select(v => v.WithPrefix(memberPrefix + property.Name)));
                result = false;
            }
        }

        return result;
    }

    private static bool TryValidateProperties(object obj, List<ErrorDetail> results, ModelValidationContext? modelValidationContext = default)
    {
        // The operation is stored under "Operation" so that validation attributes can read it from
        // the context items. Without a context, the entry is null.
        var context = new ValidationContext(obj, modelValidationContext?.ServiceProvider, null)
        {
            Items = { ["Operation"] = modelValidationContext?.Operation }
        };

        var validationResults = new List<ValidationResult>();
        // validateAllProperties makes every attribute on every property run, not only Required.
        bool result = Validator.TryValidateObject(obj, context, validationResults, validateAllProperties: true);
        // Nested levels get an empty MemberPrefix; their caller puts it in front of their path.
        results.AddRange(ToErrors(validationResults, modelValidationContext?.MemberPrefix ?? string.Empty));
        return result;
    }

    private static object? GetPropertyValue(object obj, string propertyName)
    {
        var propertyInfo = GetProperty(obj.GetType(), propertyName);
        return propertyInfo?.GetValue(obj);
    }

    private static PropertyInfo? GetProperty(Type? type, string name)
    {
        while (type is not null)
        {
            var propertyInfo = type.GetProperty(
                name,
                BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            if (propertyInfo is not null)
            {
                return propertyInfo;
            }

            type = type.BaseType;
        }

        return null;
    }

    private static List<ErrorDetail> ToErrors(IEnumerable<ValidationResult> results, string memberPrefix = "")
    {
        var errors = new List<ErrorDetail>();

        memberPrefix = ToPathPrefix(memberPrefix);

        foreach (var validationResult in results)
        {
            if (validationResult.ErrorMessage is null)
            {
                continue;
            }

            // A result with no member names is attributed to the prefix itself, so a class-level
            // error under prefix "Body" gets the field "Body". Without a prefix, the entry has no
            // field.
            if (!validationResult.MemberNames.Any())
            {
                errors.Add(new ErrorDetail
                {
                    Detail = validationResult.ErrorMessage,
                    Field = memberPrefix.Length > 0 ? memberPrefix.TrimEnd('.') : null
                });

                continue;
            }

            // A result naming several members produces one error per member, all with the same
            // message.
            foreach (string field in validationResult.MemberNames.Select(m => $"{memberPrefix}{m}"))
            {
                errors.Add(new ErrorDetail { Detail = validationResult.ErrorMessage, Field = field });
            }
        }

        return errors;
    }

    /// <summary>
    /// For example, "Body" becomes "Body." so that member names join into "Body.Title". A null or
    /// empty prefix becomes empty.
    /// </summary>
    private static string ToPathPrefix(string? memberPrefix) =>
        string.IsNullOrEmpty(memberPrefix) || memberPrefix.EndsWith('.') ? memberPrefix ?? string.Empty : memberPrefix + ".";

    /// <summary>
    /// Static shortcuts that use the shared instance with only the default non-recursive types.
    /// </summary>
    public static void Validate(object model, ModelValidationContext? modelValidationContext = default)
    {
        Default.ValidateModel(model, modelValidationContext);
    }

    public static bool TryValidate(object model, out List<ErrorDetail> results, ModelValidationContext? modelValidationContext = default)
    {
        return Default.TryValidateModel(model, out results, modelValidationContext);
    }
}
