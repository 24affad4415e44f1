/*
 * Parses case-insensitive skip-validation values ("*", "data", "references") into SkipValidation
 * flags and rejects the whole list if any value is unknown. It also maps the flags onto EPiServer
 * SaveAction flags.
 */
using System.Diagnostics.CodeAnalysis;
using EPiServer.DataAccess;

namespace Dalnonix.Cms.Service.V1;

internal static class SkipValidationExtensions
{
    private const string Any = "*";
    const string Data = "data";
    const string References = "references";
    static readonly string[] Values = [Any, Data, References];

    public static IList<string> GetStringValues()
    {
        return Values;
    }

    public static bool TryParse(IEnumerable<string>? values, out SkipValidation result, [NotNullWhen(false)] out IList<string>? invalidValues)
    {
        invalidValues = null;
        result = SkipValidation.None;

        // A null list means no skipping was requested and succeeds with None; ["DATA",
        // "references"] gives Data | References.
        if (values is null)
            return true;

        foreach (var value in values)
        {
            switch (value?.ToLowerInvariant())
            {
                case Any:
                    result |= SkipValidation.All;
                    break;
                case Data:
                    result |= SkipValidation.Data;
                    break;
                case References:
                    result |= SkipValidation.References;
                    break;
                default:
                    invalidValues ??= [];
                    // A null element also lands here and is recorded as invalid.
                    invalidValues.Add(value!);
                    break;
            }
        }

        if (invalidValues is null)
            return true;

        result = SkipValidation.None;
        return false;
    }

    public static SaveAction ToSaveAction(this SkipValidation skipValidation)
    {
        // Starts with no SaveAction flags. Data maps to SkipValidation and References to
        // SkipReferenceValidation, so Data | References yields both.
        SaveAction saveAction = 0;
        if (skipValidation.HasFlag(SkipValidation.Data))
            saveAction |= SaveAction.SkipValidation;
        if (skipValidation.HasFlag(SkipValidation.References))
            saveAction |= SaveAction.SkipReferenceValidation;
        return saveAction;
    }
}
