/*
 * Names the Prefer and Preference-Applied headers and their return values, and carries the return
 * preference bound for create, patch and delete requests.
 */
namespace Dalnonix.Cms.Service.V1;

internal sealed class ResponsePreference
{
    internal static readonly string PreferHeader = "Prefer";

    internal static readonly string PreferenceAppliedHeader = "Preference-Applied";

    internal static readonly string PreferReturnMinimal = "return=minimal";

    internal static readonly string PreferReturnRepresentation = "return=representation";

    public ReturnPreference Return { get; set; }
}
