/*
 * Writes the preference-applied response header for a Representation or Minimal return preference;
 * a null preference or any other Return value adds nothing.
 */
using Microsoft.AspNetCore.Http;

namespace Dalnonix.Cms.Service.V1;

internal static class HeaderDictionaryExtensions
{
    public static void AppendPreferenceApplied(this IHeaderDictionary headers, ResponsePreference? preference)
    {
        if (preference is not null)
        {
            if (preference.Return is ReturnPreference.Representation)
            {
                // Append adds a value rather than replacing one, so calling this twice yields two
                // header values.
                headers.Append(ResponsePreference.PreferenceAppliedHeader, ResponsePreference.PreferReturnRepresentation);
            }

            else if (preference.Return is ReturnPreference.Minimal)
            {
                headers.Append(ResponsePreference.PreferenceAppliedHeader, ResponsePreference.PreferReturnMinimal);
            }
        }
    }
}
