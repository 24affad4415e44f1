/*
 * Creates new resource keys from a random GUID in 32-hex-digit form whose first character is
 * always a letter.
 */
namespace Dalnonix.Cms.Service.V1;

internal static class ResourceKey
{
    public static string New()
    {
        string key = Guid
            .NewGuid()
            .ToString("N");

        // Ensures that the generated UUID doesn't start with a number (0-9)
        const string chars = "ghijklmnop";
        // A leading digit d becomes chars[d], so '3' becomes 'j'. Leading hex letters a to f are
        // kept.
        char c = key[0] is >= '0' and <= '9' ? chars[key[0] - '0'] : key[0];
        return $"{c}{key[1..]}";
    }
}
