/*
 * Moves model-binding errors filed under '$'-prefixed keys to keys without the '$' and leading
 * dots, rewording each message and deleting the original entry. Rewording tries a conversion
 * prefix, then the unknown-member pattern, then the null-not-allowed pattern, and otherwise keeps
 * the text.
 */
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Dalnonix.Cms.Service.V1.Problems;

/// <summary>
/// Processes and normalizes invalid model state errors for API endpoints.
/// </summary>
internal static partial class InvalidModelStateErrorProcessor
{
    /// <summary>
    /// Mapped when the error is raised by <c>JsonSerializerTypeInfo.PopulateProperties</c>. 
    /// </summary>
    [GeneratedRegex(
        @"The JSON property '([^']+)' could not be mapped to any .NET member contained in type '([^']+)'.",
        RegexOptions.Compiled)]
    internal static partial Regex ModelNotMatchingPattern();

    /// <summary>
    /// Mapped when the error is raised by <c>ConstructorInfoWithAttributes</c>. The message and property name is normalized
    /// to the knonw mapping format.
    /// </summary>
    [GeneratedRegex(
        @"The property or field '([^']+)' on type '([^']+)' doesn't allow setting null values. Consider updating its nullability annotation.",
        RegexOptions.Compiled)]
    internal static partial Regex NullNotAllowedPattern();

    /// <summary>
    /// Normalizes all model state errors that start with '$' (root-level errors) by converting them to standard property-level errors.
    /// </summary>
    /// <param name="modelState">The model state dictionary to process.</param>
    /// <remarks>
    /// This method handles JSON deserialization errors that are attached to the root ($) key by:
    /// 1. Converting error keys from '$' or '$.fieldName' to 'fieldName'
    /// 2. Translating JSON serialization errors to user-friendly messages
    /// 3. Removing the original '$' key entries
    /// </remarks>
    public static void Process(ModelStateDictionary modelState)
    {
        // Keys are copied to a list first because the loop adds and removes entries, which would
        // break enumeration of the live key collection.
        var rootErrorKeys = modelState.Keys.Where(e => e.StartsWith('$')).ToList();

        foreach (var key in rootErrorKeys)
        {
            var entry = modelState[key];
            var normalizedKey = NormalizeErrorKey(key);

            foreach (var error in entry.Errors)
            {
                // AddModelError appends, so these errors join any already recorded for the
                // normalized key rather than replacing them.
                modelState.AddModelError(
                    normalizedKey,
                    ReplaceConversionErrorMessages(error.ErrorMessage));
            }

            // Removal comes after the copy so no error is lost; a normalized key no longer starts
            // with '$' and is not revisited.
            modelState.Remove(key);
        }
    }

    /// <summary>
    /// Normalizes the error key by removing the '$' prefix and any leading dots.
    /// </summary>
    /// <param name="key">The original model state key (e.g., '$', '$.propertyName').</param>
    /// <returns>The normalized key without '$' prefix (e.g., '', 'propertyName').</returns>
    public static string NormalizeErrorKey(string key) =>
        key.TrimStart('$', '.');

    /// <summary>
    /// Translates JSON serialization error messages into user-friendly validation messages.
    /// </summary>
    /// <param name="error">The original error message from JSON serialization.</param>
    /// <returns>A sanitized, user-friendly error message.</returns>
    public static string ReplaceConversionErrorMessages(string error)
    {
        // Any conversion failure collapses to one generic sentence, whatever target type the
        // original text named.
        if (error.StartsWith(
            "The JSON value could not be converted to ",
            StringComparison.InvariantCulture))
        {
            return "The value did not match the expected type.";
        }

        var modelNotMatching = ModelNotMatchingPattern().Match(error);
        if (modelNotMatching.Success)
        {
            // Group 1 is the JSON property name and group 2 the full type name, shortened below;
            // e.g. property 'colour' on 'Dalnonix.Cms.Item' reads "The field 'colour' does not
            // exist on type 'Item'."
            return $"The field '{modelNotMatching.Groups[1].Value}' does not " +
                $"exist on type '{GetReadableType(modelNotMatching.Groups[2].Value)}'.";
        }

        var nullNotAllowed = NullNotAllowedPattern().Match(error);
        if (nullNotAllowed.Success)
        {
            // Only the member name in group 1 is kept; the owning type is dropped.
            return $"The '{nullNotAllowed.Groups[1].Value}' field does not allow 'null' values.";
        }

        return error;
    }

    /// <summary>
    /// Keeps the text after the last dot, e.g. 'A.B.Item' gives 'Item'; a name with no dot is
    /// returned whole.
    /// </summary>
    private static string GetReadableType(string typeName) =>
        typeName.Split('.').Last();
}
