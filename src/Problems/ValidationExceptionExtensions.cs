/*
 * Flattens the errors carried by a ValidationException into one lazily produced sequence without
 * duplicates. Errors stored in the exception's Data come first, whether a value holds a single
 * ValidationError or a collection of them. These are followed by one error for each member name of
 * the ValidationResult. All three sources share one set of "Property:Message" keys, so a pair
 * already yielded is skipped. Each yielded error is completed in place, taking the Data key as its
 * property name when it has none.
 */
using System.ComponentModel.DataAnnotations;
using EPiServer.Validation;

namespace Dalnonix.Cms.Service.V1.Problems;

internal static class ValidationExceptionExtensions
{
    /// <summary>
    /// Attempts to extract validation errors from a ValidationException 
    /// </summary>
    public static IEnumerable<ValidationError> ExtractValidationErrors(this ValidationException exception)
    {
        // Keys are built before the fallback name is applied, so errors without a property name
        // compare by message alone.
        var seenErrors = new HashSet<string>();

        foreach (var dataKey in exception.Data.Keys)
        {
            var source = exception.Data[dataKey];

            if (source is IEnumerable<ValidationError> errors)
            {
                foreach (var validationError in errors)
                {
                    var key = validationError.ToKeyString();
                    if (!seenErrors.Add(key))
                        continue;

                    // A Data key that isn't a string gives a null fallback, so the property name
                    // becomes empty.
                    yield return validationError.EnsureFallbackPropertyName(dataKey as string);
                }
            }
            else if (source is ValidationError error)
            {
                var key = error.ToKeyString();
                if (seenErrors.Add(key))
                {
                    yield return error.EnsureFallbackPropertyName(dataKey as string);
                }
            }
        }

        // Repeats the result's single message for each member, e.g. members Name and Url with
        // "Required" give Name:Required and Url:Required.
        var combinedValidationErrors = exception.ValidationResult?.MemberNames
                                       .Select(memberName => new ValidationError
                                       {
                                           PropertyName = memberName,
                                           ErrorMessage = exception.ValidationResult?.ErrorMessage ?? string.Empty
                                       })
                                       ?? Enumerable.Empty<ValidationError>();

        foreach (var error in combinedValidationErrors)
        {
            var key = error.ToKeyString();
            if (seenErrors.Add(key))
            {
                yield return error.EnsureFallbackPropertyName(null);
            }
        }
    }

    internal static ValidationError EnsureFallbackPropertyName(this ValidationError error, string? currentPropertyName)
    {
        // Mutates and returns the same instance rather than a copy.
        error.PropertyName ??= currentPropertyName ?? string.Empty;
        error.ErrorMessage ??= string.Empty;

        return error;
    }

    internal static string ToKeyString(this ValidationError error) => $"{error.PropertyName}:{error.ErrorMessage}";
}
