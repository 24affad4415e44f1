/*
 * A query string value provider that splits values at commas, but only for the configured keys.
 * For example, ?ids=1,2&ids=3 gives 1, 2 and 3. Other keys, and keys with no value, come back from
 * the standard query provider unchanged.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.Primitives;

namespace Dalnonix.Cms.Service.V1.ModelBinding;

/// <summary>
/// An <see cref="IValueProvider"/> which will return comma separated values if the requested key is defined and
/// has comma separated values.
/// </summary>
internal sealed class CommaSeparatedQueryStringValueProvider : QueryStringValueProvider
{
    private const char Separator = ',';
    private readonly HashSet<string> _keys;

    /// <summary>
    /// Values are read with the invariant culture, whatever the request culture is.
    /// </summary>
    public CommaSeparatedQueryStringValueProvider(
        IEnumerable<string> keys,
        IQueryCollection values)
        : base(BindingSource.Query, values, System.Globalization.CultureInfo.InvariantCulture)
    {
        // Matching ignores case, so ?IDS= matches the key ids. Null keys leave the set null, and
        // then nothing is split.
        _keys = keys?.ToHashSet(StringComparer.OrdinalIgnoreCase);
    }

    public override ValueProviderResult GetValue(string key)
    {
        var value = base.GetValue(key);

        if (value == ValueProviderResult.None ||
            _keys == null ||
            !_keys.Contains(key))
        {
            return value;
        }

        // If no value holds a comma, the original result is returned untouched.
        if (value.Values.Any(x => x?.Contains(Separator, StringComparison.OrdinalIgnoreCase) ?? false))
        {
            // Null values become empty strings and empty parts are kept, so "1,,2" gives "1", ""
            // and "2".
            return new ValueProviderResult(new StringValues(value.Values.SelectMany(x => (x ?? "").Split(Separator)).ToArray()), value.Culture);
        }

        return value;
    }
}
