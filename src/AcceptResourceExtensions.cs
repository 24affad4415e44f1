/*
 * Parses case-insensitive accept-resource values ("*", "inherited", "deleted") into combined
 * AcceptResource flags and collects every unknown value so all of them can be reported at once.
 */
using System.Diagnostics.CodeAnalysis;

namespace Dalnonix.Cms.Service.V1;

internal static class AcceptResourceExtensions
{
    private const string Any = "*";
    private const string Inherited = "inherited";
    private const string Deleted = "deleted";
    static readonly string[] Values = [Any, Inherited, Deleted];

    public static IList<string> GetStringValues()
    {
        return Values;
    }

    public static bool TryParse(IEnumerable<string>? values, out AcceptResource result, [NotNullWhen(false)] out IList<string>? invalidValues)
    {
        invalidValues = null;
        // Flags are ORed onto Default, so ["Inherited", "DELETED"] yields Default | Inherited |
        // Deleted. A null list means nothing was requested and succeeds with Default.
        result = AcceptResource.Default;

        if (values is null)
            return true;

        foreach (var value in values)
        {
            // A null element falls to the default branch and is recorded as an invalid value.
            switch (value?.ToLowerInvariant())
            {
                case Any:
                    result |= AcceptResource.Any;
                    break;

                case Inherited:
                    result |= AcceptResource.Inherited;
                    break;
                case Deleted:
                    result |= AcceptResource.Deleted;
                    break;
                default:
                    invalidValues ??= [];
                    invalidValues.Add(value!);
                    break;
            }
        }

        if (invalidValues is null)
            return true;

        // On any invalid value the partial flags are discarded, so callers never see a half-parsed
        // result.
        result = AcceptResource.Default;
        return false;
    }
}
